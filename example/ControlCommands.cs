// The host's part: commands that work the controls a player holds rather than clicks: a left-button drag between two
// world points; and the HUD's status bars and pictures for `screen`.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

static partial class Program
{
	static float[] Numbers(string arg) { return arg.Split(' ').Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray(); }

	/// Runs the command if it is one of these; false if it is not.
	static bool ControlCommand(string command, string arg)
	{
		switch (command)
		{
			case "drag":
				float[] d = Numbers(arg);
				Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(d[0], d[1], d[2]));
				Input.SetKey(KeyCode.Mouse0, true);
				Frames(1);
				Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(d[3], d[4], d[5]));
				Frames(2);
				Input.SetKey(KeyCode.Mouse0, false);
				Frames(1);
				return true;
		}
		return false;
	}

	/// The path of t's names below the HUD camera.
	static string HudPath(Transform t) { return t.parent && t.parent.name != "HUDCamera" ? HudPath(t.parent) + "/" + t.name : t.name; }

	/// Prints the status bars and the pictures the HUD camera shows.
	static void HudParts()
	{
		int hud = LayerMask.NameToLayer("RE HUD");
		foreach (GUINormalizedStatusBar b in Object.FindObjectsOfType(typeof(GUINormalizedStatusBar)).Cast<GUINormalizedStatusBar>().Where(b => b.gameObject.layer == hud))
			Console.WriteLine("  bar " + HudPath(b.transform) + ": " + F(b.NormalizedValue));
		foreach (Renderer r in Object.FindObjectsOfType(typeof(Renderer)).Cast<Renderer>().Where(r => r.gameObject.layer == hud && r.enabled && r.sharedMaterial && r.sharedMaterial.mainTexture))
			Console.WriteLine("  picture " + HudPath(r.transform) + ": " + r.sharedMaterial.mainTexture.name);
	}
}
