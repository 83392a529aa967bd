/*
 * Builds a multi-floor block from a layout grid: first the outer walls, merged into large panels,
 * and then optional spans at outer corners and in solid cells. When BuildToUnderlyingSurface is
 * set, the height comes from the object's world y, and Floors is overwritten from it. A
 * four-dimensional mapping array records the wall faces that a panel already covers, so each face
 * is emitted only once.
 */
using UnityEngine;
using System.Collections;
using LandaVel.Campus;
using LandaVel;


[AddComponentMenu("Construction/Stack Constructor")]
public class StackConstructor : Constructor 
{
	public int Floors = 5;
	public bool AddOuterWalls = true;
	public bool AddOuterWallCornerSpans = true;
	public bool AddSpansInMiddleOfSolidLayoutNodes = false;
	public string CustomSpan;
	
	public bool BuildToUnderlyingSurface;
	
	/// <summary>
	/// Total height in units; floors are spread evenly over it.
	/// </summary>
	float DesiredHeight; //Set in AddConstruction

	protected override bool IsPositionDependant {
		get {
			if(BuildToUnderlyingSurface)
				return true;
			
			return false;
		}
	}
	
	protected override int DependantChangeCount {
		get {
			int result = base.DependantChangeCount;
			if(AddOuterWalls) result ++;
			if(AddOuterWallCornerSpans) result ++;
			if(AddSpansInMiddleOfSolidLayoutNodes) result ++;
			if(BuildToUnderlyingSurface) result ++;
			
			result += Floors;
			
			return result;
		}
	}
	
	
	protected override void AddConstruction()
	{
		Mesh m = ConstructionMesh;
		
		if(BuildToUnderlyingSurface)
		{
			// A world y of 4.6 gives 5 floors of 0.92 units each.
			DesiredHeight = transform.position.y;
			Floors = (int)(DesiredHeight+1f);
		}
		else DesiredHeight = Floors; // one unit a floor
		
		LayoutSurfaceDataContainer surface = Layout;
		
		ConstructionStyle.Wall wallstyle = Style.LargeWallSurface;

		int[] tris = null;
		Vector3[] verts = null;
		Vector2[] uv = null;

		//UPDATE WALLS
		float wallAvgHeightPerFloor = DesiredHeight/Floors;
		
		// Indexed by floor, cell x, cell y and side.
		bool[,,,] mapping = new bool[Floors,Layout.SizeX,Layout.SizeY,4];
		
		for(int i = 0; i < Floors; i++)
		{
			for(int x = 0; x < Layout.SizeX; x++)
			{
				for(int y = 0; y < Layout.SizeY; y++)
				{
					//Create the outer walls of a layout
					bool[] walls = surface.GetWalls(x,y);
			
					for(int z = 0; z < 4; z++)
					{
						if(walls[z] && ! mapping[i,x,y,z] && AddOuterWalls)
						{
							bool basicwallfill = true;
							
							Vector3 directiondepth = new Vector3(0f,0f,1f);
							
							// Gives the outward direction of side z: 0 is +Z and 1 is +X. The y
							// scale has no effect because y is 0, and wallpos sits half a cell
							// toward that side.
							directiondepth = Matrix4x4.TRS(new Vector3(), Quaternion.AngleAxis(z*90f,Vector3.up), new Vector3(1f, wallAvgHeightPerFloor, 1f)).MultiplyPoint(directiondepth);
							
							Vector3 wallpos = new Vector3(x+directiondepth.x*0.5f, -i-0.5f, y+directiondepth.z*0.5f);
							wallpos+= TopSurface.LocalAnchor;
							Matrix4x4 bigwallbase = Matrix4x4.TRS(wallpos, Quaternion.AngleAxis(z*90f,Vector3.up), new Vector3(1f,1f,1f));
							
							int xsize = x;
							int ysize = i;
							
							// GetWalls does not depend on the floor, so each floor from i upward
							// finds the same run; every one of those faces is marked, and ysize
							// ends at the top floor.
							for(int t = ysize; t < Floors; t++)
							{
								ysize = t;
								// Sides 0 and 2 run along x, and sides 1 and 3 run along y.
								if(z == 0 || z == 2)
								{
									for(int j = x; j < surface.SizeX; j++)
									{
										bool[] surroundingQueryWalls = surface.GetWalls(j,y);
										if(surroundingQueryWalls[z])
										{
											xsize = j-x+1;
											mapping[t,j,y,z] = true;
											
										}
										else break;
									}
								}
								else
								{
									for(int j = y; j < surface.SizeY; j++)
									{
										bool[] surroundingQueryWalls = surface.GetWalls(x,j);
										if(surroundingQueryWalls[z])
										{
											xsize = j-y+1;
											mapping[t,x,j,z] = true;
										}
										else break;
									}
								}
							}
							
							
							if(xsize >= 1 || ysize-i >= 1)
							{
								// The number of floors covered; starting at floor 0 with 5 floors
								// gives 5.
								float ysizef = ysize-i+1;
								
								// Moves the panel down by its own height; for sides 1 and 2 it is
								// also moved back by the run length along the rotated x axis.
								Vector3 adjustscale = new Vector3(0f,-ysizef*wallAvgHeightPerFloor+0.5f,0f);
								
								if(z == 2 || z == 1)
								{
									adjustscale.x -= xsize;
								}
								
								if(z == 1 || z == 3)
								{
									wallpos.x+=0.5f;
								}
								else
								{
									wallpos.z+=0.5f;
								}
								
								wallpos+= Matrix4x4.TRS(new Vector3(), Quaternion.AngleAxis(z*90f,Vector3.up), new Vector3(1f,1f,1f)).MultiplyPoint(adjustscale);
								
								bigwallbase = Matrix4x4.TRS(wallpos, Quaternion.AngleAxis(z*90f,Vector3.up), new Vector3(1f,wallAvgHeightPerFloor,1f));
								
								// Receives the height in floors and the width in cells, with the
								// per-floor height carried in the matrix's y scale.
								wallstyle.Add(this, m, bigwallbase, ysizef, xsize);
								
								basicwallfill = false;
							}
							
							if(basicwallfill)
							{
								// Single-cell wall taken from the style's wall surface mesh.
								tris = Style.WallSurfaceMesh.triangles;
								verts = Style.WallSurfaceMesh.vertices;
								uv = Style.WallSurfaceMesh.uv;
								
								wallpos+= new Vector3(0.5f,0,0.5f);
								
								bigwallbase = Matrix4x4.TRS(wallpos, Quaternion.AngleAxis(z*90f,Vector3.up), new Vector3(1f,wallAvgHeightPerFloor,1f));
								AddToMesh(m, tris, verts, uv, null, null, bigwallbase);
							}
						}
					}
				}
			}
		}
		
		float height;

		//UPDATE SPANS
		if(AddOuterWallCornerSpans || AddSpansInMiddleOfSolidLayoutNodes)
		{
			Mesh spanmesh = Style.OuterWallCornerSpan.Mesh;
			
			ConstructionStyle.Span span = Style.OuterWallCornerSpan;
			
			// A span found under CustomSpan replaces the default corner span, but the default's
			// mesh still decides whether any span is added.
			if(Style.GetCustomSpan(CustomSpan) != null)
			{
				span = Style.GetCustomSpan(CustomSpan);
			}
			
			if(spanmesh)
			{	
				for(int x = 0; x < Layout.SizeX; x++)
				{
					for(int y = 0; y < Layout.SizeY; y++)
					{
						bool[] osurface = surface.GetOuterCorners(x,y);
						
						height = Floors;
	
						span.SetHeight(DesiredHeight);
						
						if(AddSpansInMiddleOfSolidLayoutNodes)
						{
							if(Layout.IsSolid(new Point2DInt(x,y)))
							{
								Vector3 vec2 = new Vector3(x,-height,y);
								vec2+=new Vector3(0.5f,0f,0.5f);
								vec2+= TopSurface.LocalAnchor;
								// The anchor's y is scaled along with the floor offset, because
								// the scaling comes after the anchor is added.
								vec2.y *= wallAvgHeightPerFloor;
								Matrix4x4 mtrx3 = Matrix4x4.TRS(vec2, Quaternion.AngleAxis(-90f,Vector3.right), new Vector3(1f,1f,1f));
								AddToMesh(m, span.triangles, span.verts, span.uvs, null, null, mtrx3);
							}
							
							// Called for every cell while this option is on, whether or not the
							// cell is solid.
							span.Instantiate(gameObject, this);
						}
						
						if(AddOuterWallCornerSpans)
						{
							for(int i = 0; i < 4; i++)
							{
								if(osurface[i])
								{					
									Vector3 transnorm = new Vector3(1,0,-1);
		
									// Turning (1,0,-1) by -i·90° selects corner i; after the
									// half-cell offset, the span stands on that cell corner.
									transnorm = Matrix4x4.TRS(new Vector3(), Quaternion.AngleAxis(-i*90f,Vector3.up), new Vector3(1f,1f,1f)).MultiplyPoint(transnorm);
										
									Vector3 vec2 = new Vector3(x+transnorm.x*0.5f, -height, y+transnorm.z*0.5f);
									vec2+=new Vector3(0.5f,0f,0.5f);
									vec2+= TopSurface.LocalAnchor;
									vec2.y *= wallAvgHeightPerFloor;
									// Each corner gets its own quarter turn about z, -90°·(i+1),
									// applied after the fixed -90° turn about x.
									Matrix4x4 mtrx2 = Matrix4x4.TRS(vec2, Quaternion.AngleAxis(-90f,Vector3.right)*Quaternion.AngleAxis(-90f*(i+1),Vector3.forward), new Vector3(1f,1f,1f));
									AddToMesh(m, span.triangles, span.verts, span.uvs, null, null, mtrx2);
								}
							}
						}
					}
				}
			}
		}
	}
}
