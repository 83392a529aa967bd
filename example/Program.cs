// The host's part: registers each scene by name, loads the main menu, runs the frame loop and reads typed commands
// from standard input; it prints the log as it comes and, on `screen`, what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

static class Program
{
	static void Main()
	{
		Scenes.Register();
		Application.LoadLevel(Scenes.First);
		Player.Frame();
		string line;
		while (!Player.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			string arg = words.Length > 1 ? words[1] : "";
			Console.WriteLine("> " + line.Trim());
			switch (words[0])
			{
				case "frames": Frames(int.Parse(arg)); break;
				case "click": Click(arg); break;
				case "point":
					string[] w = arg.Split(' ');
					Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(float.Parse(w[0], CultureInfo.InvariantCulture), float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture)));
					Press(KeyCode.Mouse0);
					break;
				case "rightclick": Press(KeyCode.Mouse1); break;
				case "audio": Audio(); break;
				case "button": GUI.PendingPress = arg; Frames(1); Unanswered(GUI.PendingPress != null, "no button " + arg); GUI.PendingPress = null; break;
				case "slider":
					string[] s = arg.Split(' ');
					GUI.PendingSliderIndex = int.Parse(s[0]);
					GUI.PendingSliderValue = float.Parse(s[1], CultureInfo.InvariantCulture);
					Frames(1);
					Unanswered(GUI.PendingSliderIndex >= 0, "no slider " + s[0]);
					GUI.PendingSliderIndex = -1;
					break;
				case "key": Press((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
				case "mouse":
					string[] p = arg.Split(' ');
					Input.mousePosition = new Vector3(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture), 0);
					Frames(1);
					break;
				case "screen": Screen(); break;
				case "where": Where(arg); break;
				case "quit": Player.QuitRequested = true; break;
				default: Console.WriteLine("unknown command " + words[0]); break;
			}
		}
		Console.WriteLine("quit");
	}

	static void Frames(int n) { for (int i = 0; i < n && !Player.QuitRequested; i++) Player.Frame(); }
	static void Unanswered(bool unanswered, string message) { if (unanswered) Console.WriteLine(message); }

	/// Aims the mouse at the named element through the camera that sees its layer, then presses and releases the left button.
	static void Click(string name)
	{
		GameObject go = GameObject.Find(name);
		if (!go) { Console.WriteLine("no element " + name); return; }
		Camera cam = Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().Where(c => c.enabled && (c.cullingMask & (1 << go.layer)) != 0)
			.OrderByDescending(c => c.depth).FirstOrDefault();
		if (!cam) { Console.WriteLine("no camera sees " + name); return; }
		Vector3 point = go.collider ? go.collider.bounds.center : go.transform.position;
		Input.mousePosition = cam.WorldToScreenPoint(point);
		Press(KeyCode.Mouse0);
	}

	/// Holds a key or mouse button down for one frame and lets it go the next.
	static void Press(KeyCode key) { Input.SetKey(key, true); Frames(1); Input.SetKey(key, false); Frames(1); }

	/// Prints the position of each object in the scene whose name starts with the given name.
	static void Where(string name)
	{
		foreach (Transform t in Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>())
			if (t.gameObject.active && t.name.StartsWith(name)) Console.WriteLine("  " + t.name + " at " + t.position);
	}

	/// Prints the GUI drawn in the last frame and the text of every visible TextMesh.
	static void Screen()
	{
		Console.WriteLine("screen:");
		foreach (string line in GUI.Drawn) Console.WriteLine("  " + line);
		foreach (TextMesh t in Object.FindObjectsOfType(typeof(TextMesh)).Cast<TextMesh>())
			if (!t.renderer || t.renderer.enabled) Console.WriteLine("  text " + t.name + ": " + t.text);
	}

	/// Prints the listener's volume and each AudioSource: its object, clip, whether it plays and loops, its time and volume.
	static void Audio()
	{
		Console.WriteLine("audio: listener volume " + AudioListener.volume.ToString("0.###", CultureInfo.InvariantCulture));
		foreach (AudioSource a in Object.FindObjectsOfType(typeof(AudioSource)).Cast<AudioSource>())
			Console.WriteLine("  " + a.name + ": " + (a.clip ? a.clip.name : "no clip") + (a.isPlaying ? " playing" : " stopped") + (a.loop ? " loop" : "")
				+ " time " + a.time.ToString("0.###", CultureInfo.InvariantCulture) + " volume " + a.volume.ToString("0.###", CultureInfo.InvariantCulture));
	}
}
