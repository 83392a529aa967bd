// The host's part: commands that show what the scene components build and write: the frame rate the device runs at,
// a named object's mesh, a material property, a camera's settings, and the editor's painting of a layout block.
using System;
using System.Globalization;
using UnityEngine;

static partial class Program
{
	static string F(float f) { return f.ToString("0.###", CultureInfo.InvariantCulture); }
	static string F(Vector3 v) { return "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")"; }

	/// Runs the command if it is one of these; false if it is not.
	static bool SceneryCommand(string command, string arg)
	{
		if (command == "fps") { Player.FrameTime = 1f / float.Parse(arg, CultureInfo.InvariantCulture); return true; }
		if (command != "mesh" && command != "material" && command != "camera" && command != "layout") return false;
		// The object's name may hold spaces: material and layout take their last one and three words after it.
		string[] w = arg.Split(' ');
		int words = command == "material" ? 1 : command == "layout" ? 3 : 0;
		string name = string.Join(" ", w, 0, w.Length - words);
		w = w[(w.Length - words - 1)..];
		w[0] = name;
		GameObject go = GameObject.Find(name);
		if (!go) { Console.WriteLine("no object " + name); return true; }
		switch (command)
		{
			case "mesh":
				Mesh m = go.GetComponent<MeshFilter>() ? go.GetComponent<MeshFilter>().sharedMesh : go.GetComponent<SkinnedMeshRenderer>() ? go.GetComponent<SkinnedMeshRenderer>().sharedMesh : null;
				if (!m) { Console.WriteLine("no mesh on " + w[0]); break; }
				Console.WriteLine("mesh " + w[0] + ": " + m.name + ", " + m.vertexCount + " vertices, " + m.triangles.Length / 3 + " triangles in " + m.subMeshCount + " submeshes, size " + F(m.bounds.size));
				break;
			case "material":
				foreach (Material mat in go.renderer ? go.renderer.sharedMaterials : new Material[0])
				{
					string value;
					if (w[1].Contains("Matrix"))
					{
						Matrix4x4 x = mat.GetMatrix(w[1]);
						value = "";
						for (int r = 0; r < 4; r++) value += (r > 0 ? " | " : "") + F(x[r, 0]) + " " + F(x[r, 1]) + " " + F(x[r, 2]) + " " + F(x[r, 3]);
					}
					else
					{
						Vector4 v = mat.GetVector(w[1]);
						value = v == Vector4.zero ? F(mat.GetFloat(w[1])) : "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ", " + F(v.w) + ")";
					}
					Console.WriteLine("material " + mat.name + " " + w[1] + (mat.HasProperty(w[1]) ? ": " + value : ": unset"));
				}
				break;
			case "camera":
				Camera c = go.camera;
				Console.WriteLine("camera " + w[0] + ": enabled " + c.enabled + ", depth " + F(c.depth) + ", mask " + c.cullingMask + ", clear " + c.clearFlags + ", fov " + F(c.fieldOfView)
					+ ", near " + F(c.nearClipPlane) + ", far " + F(c.farClipPlane) + ", aspect " + F(c.aspect) + ", scale " + F(go.transform.localScale) + ", parent " + (go.transform.parent ? go.transform.parent.name : "none"));
				if (c.RenderCount > 0) Console.WriteLine("  rendered " + c.RenderCount + " times, last with mask " + c.RenderedMask);
				break;
			case "layout":
				LayoutSurfaceDataContainer layout = go.GetComponent<LayoutSurface>().LayoutData;
				layout.SetBlock(int.Parse(w[1]), int.Parse(w[2]), layout.AllDefinitions[int.Parse(w[3])]);
				Frames(1);
				break;
		}
		return true;
	}
}
