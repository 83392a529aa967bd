/*
 * Holds a building style asset and turns template meshes into sized geometry. Template coordinates
 * lie on a 0–3 grid. The 0–1 and 2–3 bands are end bands sized by settings, and 1–2 is a middle
 * band that stretches. Span stretches along z to a height, and Wall stretches along x and y to a
 * width and height. Span.SetHeight caches the stretched arrays, while Wall.Add remaps vertices,
 * retiles UVs and hands the result to Constructor.AddToMesh. InternalInstantiator spawns prefabs
 * relative to a parent and records them for removal, and the ChangeCount sums act as cheap
 * signatures of edited settings.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Security.AccessControl;
using System.IO;

public class ConstructionStyle : ScriptableObject {

	[System.Serializable] public class Span {

		public enum ESpanType { StretchMidsection, InstantiateMidsection }

		public ESpanType SpanType;
		public Mesh Mesh;
		public float BeginSpanLength = 0.5f;
		public float EndSpanLength = 0.5f;
		public float XYScale = 0.5f;
		private float LastHeight;
		public List<InternalInstantiator> InstantiatedObjects = new List<InternalInstantiator>();

		/// <summary>
		/// These arrays are filled by SetHeight and stay null until it first runs with a height
		/// other than LastHeight, which starts at 0.
		/// </summary>
		internal int[] triangles;
		internal Vector3[] verts;

		internal Vector2[] uvs;
		public void ModifyForHeight(ref int[] triangles, ref Vector3[] verts, ref Vector2[] uvs, float totalHeight) {
			switch(SpanType) { 
				case ESpanType.StretchMidsection: { 
				for(int i=0;i<verts.Length;i++) {
					var vert = verts[i];
					// For example, with Begin 0.5, End 0.5 and totalHeight 3, z 0.5 becomes 0.25,
					// z 1.5 becomes Lerp(0.5, 2.5, 0.5) = 1.5, and z 2.5 becomes 0.25 + 2.5 =
					// 2.75. Only verts change; triangles and uvs pass through.
					if(vert.z<=1) { vert.z = BeginSpanLength * vert.z; }
					else if(vert.z>=2) { vert.z = (vert.z-2)*EndSpanLength + totalHeight-EndSpanLength; }
					else { vert.z = Mathf.Lerp(BeginSpanLength,totalHeight-EndSpanLength,(vert.z-1)); }
					vert.x *= XYScale;
					vert.y *= XYScale;
					verts[i] = vert;
				}} break;
				default: Debug.LogWarning("Unimplimented span mode"); break;
			}
		}
		/// <summary>
		/// The total sums the settings, each scaled by 1000 and truncated, plus every
		/// instantiator's sum. A change in the total signals an edit, but different settings can
		/// give the same total.
		/// </summary>
		internal int ChangeCount { 
			get { 
				var result = 0;
				result += (int)SpanType;
				result += (int)(BeginSpanLength*1000);
				result += (int)(EndSpanLength*1000);
				result += (int)(XYScale*1000);
				foreach(var it in InstantiatedObjects) result+=it.ChangeCount;
				return result;
			}
		}

		public void SetHeight(float height) { 
			// The cache is rebuilt only when the height differs exactly from the stored one, so
			// repeated calls with the same height reuse it.
			if(!height.Equals(LastHeight)) { 
				LastHeight = height;
				// Fresh copies are read from Mesh each time, so stretching never compounds on data
				// that was already stretched.
				triangles = this.Mesh.triangles;
				verts = this.Mesh.vertices;
				uvs = this.Mesh.uv;
				ModifyForHeight(ref triangles, ref verts, ref uvs, height);
				
			}
		}
		
		public void Instantiate(GameObject parent,Constructor constructor) { 
			foreach(var it in InstantiatedObjects) it.Instantiate(parent,constructor.Instances);
		}
	}
	[System.Serializable] public class CustomSpan : Span { 
		public string Name;
	}
	public Span OuterWallCornerSpan = new Span();
	public Wall LargeWallSurface = new Wall();
	public List<CustomSpan> CustomSpans;
	public Path SkywayPath = new Path();
	/// <summary>
	/// Returns the first custom span whose Name matches by Global.IsEqual, or null when none does.
	/// </summary>
	public Span GetCustomSpan(string name) { 
		foreach(var it in CustomSpans) if(LandaVel.Global.IsEqual(it.Name,name)) return it;
		return null;	
	}
	/// <summary>
	/// SkywayPath and the mesh and material fields below are not part of this sum.
	/// </summary>
	internal int ChangeCount { 
		get { 
			var result = 0;
			result += OuterWallCornerSpan.ChangeCount;
			result += LargeWallSurface.ChangeCount;
			foreach(Span it in CustomSpans) result+=it.ChangeCount;
			return result;
		}
	}
	[System.Serializable] public class Wall {
		public enum EScaleType { ScaledFrame, SimplePanels }
		public EScaleType ScaleType;
		public Material FrameInnerMaterial;
		public Material FrameOuterMaterial;
		public float FrameWidth = 0.5f;
		public float FrameHeight = 0.5f;
		public Mesh Mesh;
		public float InnerMaterialScale = 1;
		public InternalInstantiator OuterWallInstances = new InternalInstantiator();
		public InternalInstantiator InterriorWallInstances = new InternalInstantiator();
		internal int ChangeCount { 
			get { 
				var result = 0;
				result += (int)ScaleType;
				result += Mesh.GetInstanceID();
				result += (int)(FrameWidth*1000);
				result += (int)(FrameHeight*1000);
				result += (int)(InnerMaterialScale*1000);
				if(FrameInnerMaterial) result += FrameInnerMaterial.GetInstanceID();
				if(FrameOuterMaterial) result += FrameOuterMaterial.GetInstanceID();
				return result;
			}
		}
		Material[] AllMats { get { 
			Material[] result = null;
			if(ScaleType == EScaleType.ScaledFrame) result = new Material[] { FrameInnerMaterial,FrameOuterMaterial };
			return result;
		}}
		/// <summary>
		/// Submeshes 0 and 1 are paired with the outer and inner frame materials, in that order,
		/// and sent with mat to construction.AddToMesh.
		/// </summary>
		public void Add(Constructor construction, Mesh meshToAddTo, Matrix4x4 mat, float totalHeight, float totalWidth) { 
			int[][] topVertexIndices = null;
			Vector3[] topVertices = null;
			Vector2[] topUV0 = null;
			Vector2[] topUV1 = null;
			Material[] topMats = null;
			{				
				topVertexIndices = new int[2][];
				
				
				{
					topVertexIndices[0] = Mesh.GetTriangles(0);
					topVertexIndices[1] = Mesh.GetTriangles(1);					
					topVertices = Mesh.vertices;
					topUV0 = Mesh.uv;
					topUV1 = Mesh.uv2;
					topMats = new Material[] { FrameOuterMaterial, FrameInnerMaterial };
					
				}
				
			}
			// The size is truncated before scaling and the product is truncated, with a floor of
			// 1. For example, totalWidth 3.7 with scale 1 gives 3, and with scale 0.2 gives 0.6,
			// raised to 1.
			var innerMatWidth = (int)Mathf.Max((int)totalWidth * InnerMaterialScale, 1);
			var innerMatHeight = (int)Mathf.Max((int)totalHeight * InnerMaterialScale, 1); 
			
			switch(ScaleType) { 
				case EScaleType.ScaledFrame: { 
					// Both axes use the same banding as Span. For example, with FrameWidth 0.5 and
					// totalWidth 4, x 0.5 becomes 0.25, x 1.5 becomes Lerp(0.5, 3.5, 0.5) = 2, and
					// x 2.5 becomes 3.75.
					for(int i=0;i<topVertices.Length;i++) {
						var v = topVertices[i];
						var u0 = topUV0[i];
						var u1 = topUV1[i];
							// x
							if(v.x <= 1) { v.x = FrameWidth * v.x; }
							else if(v.x >= 2) { v.x = (v.x-2)*FrameWidth + totalWidth-FrameWidth; }
							else { v.x = Mathf.Lerp(FrameWidth,totalWidth-FrameWidth,(v.x-1)); }
							// y
							if(v.y <= 1) { v.y = FrameHeight * v.y; }
							else if(v.y >= 2) { v.y = (v.y-2)*FrameHeight + totalHeight-FrameHeight; }
							else { v.y = Mathf.Lerp(FrameHeight,totalHeight-FrameHeight,(v.y-1)); }
							// uv2 serves as a tiling flag. When its x is above 1.5, both uv0 axes
							// are tiled; otherwise each axis is tiled only where its uv2 component
							// exceeds 0.05.
							if(u1.x > 1.5f) { 
								u0.x *= innerMatWidth;
								u0.y *= innerMatHeight;
							} else { 
								if(u1.y > 0.05f) u0.y *= innerMatHeight;
								if(u1.x > 0.05f) u0.x *= innerMatWidth;
							}
						topVertices[i] = v;
						topUV0[i] = u0;						
					}
				} break;
				// SimplePanels also lands here, which adds the template unchanged.
				default: Debug.LogWarning("Unimplimented span mode"); break;
			}
			construction.AddToMesh(meshToAddTo,topMats,topVertexIndices,topVertices,topUV0,null,null,mat);
		}
	}
	[System.Serializable] public class Path {
		public Mesh Mesh;
		public Material[] Materials;
	}
	public Mesh WallSurfaceMesh;
	public Mesh TopSurfaceMesh;
	public Material TopSurfaceMaterial;
}
[System.Serializable]
public class InternalInstantiator {
	public GameObject GameObjectToInstantiate;
	public Vector3 LocalParentOffset;
	public Vector3 LocalParentRotation;
	public bool InheritStatic = true;
	[System.Serializable] public class Instance {
		public GameObject InstantiatedObject;
	}
	/// <summary>
	/// Every spawned object is destroyed immediately, skipping null entries and objects already
	/// destroyed; the list itself is not cleared.
	/// </summary>
	public static void Destroy(List<Instance> instances) { 
		foreach(var instance in instances) { 
			if(instance!=null && instance.InstantiatedObject)  
				MonoBehaviour.DestroyImmediate(instance.InstantiatedObject);
		}
	}
	/// <summary>
	/// For example, an offset of (1, 0.5, 0) adds 150.
	/// </summary>
	public int ChangeCount { 
		get { 
			var result = 0;
			result += (int)(100*(LocalParentOffset.x+LocalParentOffset.y+LocalParentOffset.z));
			result += (int)(100*LocalParentRotation.magnitude);
			return result;
		}
	}
	public void Instantiate(GameObject parent, List<Instance> instances) {
		if(GameObjectToInstantiate) {
			var t = (GameObject)GameObject.Instantiate(GameObjectToInstantiate); 
			t.transform.localPosition = parent.transform.localToWorldMatrix.MultiplyPoint3x4(LocalParentOffset);
			t.transform.localRotation = parent.transform.rotation * Quaternion.Euler(LocalParentRotation);
			if(InheritStatic && parent.isStatic) t.isStatic = true;
			// Position and rotation were set while the object had no parent, so they are world
			// values, and Unity keeps them when the parent is assigned.
			if(Application.isEditor) t.transform.parent = Constructor.ConstructionInstanceParent.transform;
			else t.transform.parent = parent.transform;
			var instance = new Instance();
			instance.InstantiatedObject = t;
			instances.Add(instance);			
		}
	}
}
