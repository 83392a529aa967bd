/*
 * Builds a strip of mesh along a Path by placing one copy of the style's SkywayPath mesh on each
 * step of the path's physical length. Each copy is bent to follow the path, widened and offset,
 * then converted into this object's local space before it is appended. DependantChangeCount adds
 * all of these settings into one integer; the fractional ones are multiplied by 1000 and truncated
 * first, so changes smaller than 0.001 leave that sum unchanged.
 */
using UnityEngine;
using LandaVel.Campus;

[AddComponentMenu("Construction/PathConstructor")]
public class PathConstructor : Constructor 
{
	public Path ConstructionPath;
	public float WidthScaleMultiplier = 1f;
	public float LengthScaleMultiplier = 1f;
	public float UVMultiplier = 0.1f;
	public Vector3 PathWorldOffset;
	
	public int Sections 
	{
		get 
		{
			// Truncates toward zero: a length of 10.7 with a multiplier of 1 gives 10.
			return (int)(ConstructionPath.PathPhysicalLength*LengthScaleMultiplier);
		}
	}
	
	protected override int DependantChangeCount {
		get {
			// With no path assigned the sum is 0, which also keeps Sections from reading a missing
			// path.
			if(!ConstructionPath) return 0;
			return base.DependantChangeCount+ConstructionPath.DependantChangeCount+(int)(WidthScaleMultiplier*1000f)+Sections+(int)(UVMultiplier*1000f)+(int)(PathWorldOffset.magnitude*1000f);
		}
	}
	
	protected override void AddConstruction ()
	{
		Mesh m = ConstructionMesh;
		Matrix4x4 worldToLocal = transform.worldToLocalMatrix;
		
		float beginSegmentTime, endSegmentTime, currentTime;
		float currentDistance = 0f;
		
		int sectionCounter = 0;
		
		// Each pass covers LengthScaleMultiplier units of length, and the last pass is clamped to
		// the end: a length of 10.5 with a step of 1 gives 11 sections, the last one 0.5 long.
		while(currentDistance < ConstructionPath.PathPhysicalLength)
		{
			beginSegmentTime = ConstructionPath.GetNormalizedTimeAtPhysicalLength(currentDistance);
			// The compound assignment inside Min advances currentDistance before the clamp is
			// applied.
			currentDistance = Mathf.Min(currentDistance+=LengthScaleMultiplier, ConstructionPath.PathPhysicalLength);
			endSegmentTime = ConstructionPath.GetNormalizedTimeAtPhysicalLength(currentDistance);
			
			if(m)
			{
				// Unity's Mesh array getters return copies, so editing these arrays leaves the
				// style mesh unchanged and each section starts from fresh data.
				Vector3[] verts = Style.SkywayPath.Mesh.vertices;
				Vector2[] uv = Style.SkywayPath.Mesh.uv;
				Vector3[] normals = Style.SkywayPath.Mesh.normals;
				Vector4[] tangents = Style.SkywayPath.Mesh.tangents;
			
				for(int i = 0; i < verts.Length; i++)
				{
					Vector3 candidate = verts[i];
					// Source z is expected to run from -0.5 to 0.5, which maps to 0..1 across the
					// segment, so z = 0 lands on the segment's midpoint time; z is then zeroed
					// because the bank matrix supplies the position along the path.
					currentTime = Mathf.Lerp(beginSegmentTime,endSegmentTime,candidate.z+0.5f);
					candidate.z = 0f;
					Matrix4x4 bank = ConstructionPath.GetConstructionTransformAtTime(currentTime);
					
					normals[i] = bank.MultiplyVector(normals[i]);
					tangents[i] = bank.MultiplyVector(new Vector3(tangents[i].x, tangents[i].y, tangents[i].z));
				
					candidate.x *= WidthScaleMultiplier;
				
					// Adding the section index keeps the texture running on along the path: v =
					// 0.5 in section 3 with a multiplier of 0.1 gives 0.35.
					uv[i].y = UVMultiplier*(uv[i].y+sectionCounter);
					
					candidate = bank.MultiplyPoint3x4(candidate);

					candidate += PathWorldOffset;
					
					// The order is path frame, then world offset, then local space, which is why
					// AddToMesh receives an identity matrix.
					candidate = worldToLocal.MultiplyPoint3x4(candidate);
					
					verts[i] = candidate;
				}
				
				AddToMesh(m, Style.SkywayPath.Materials, Style.SkywayPath.Mesh, verts, uv, normals, tangents, Matrix4x4.identity);
			}
			
			sectionCounter++;
		}
	}
}
