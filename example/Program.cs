// The host's part: registers each scene by name, loads the main menu, runs the frame loop and reads typed commands
// from standard input; it prints the log as it comes and, on `screen`, what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

static partial class Program
{
	static void Main(string[] args)
	{
		Scenes.Register();
		Application.LoadLevel(args.Length > 0 ? args[0] : Scenes.First);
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
				case "click": Click(arg, KeyCode.Mouse0); break;
				case "point":
					float[] w = Numbers(arg);
					Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(w[0], w[1], w[2]));
					Press(KeyCode.Mouse0);
					break;
				case "rightclick": if (arg == "") Press(KeyCode.Mouse1); else Click(arg, KeyCode.Mouse1); break;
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
				case "axis":
					int a = arg.LastIndexOf(' ');
					Input.SetAxis(arg.Substring(0, a), float.Parse(arg.Substring(a + 1), CultureInfo.InvariantCulture));
					break;
				case "key": Press((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
				case "hold": Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true), true); break;
				case "release": Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true), false); break;
				case "mouse":
					float[] p = Numbers(arg);
					Input.mousePosition = new Vector3(p[0], p[1], 0);
					Frames(1);
					break;
				case "pixel": Pixel(arg.Split(' ')); break;
				case "object": Show(arg); break;
				case "send": Send(arg.Split(new[] { ' ' }, 3)); break;
				case "screen": Screen(); break;
				case "where": Where(arg); break;
				case "color": Colors(arg); break;
				case "quit": Player.QuitRequested = true; break;
				default: if (!SceneryCommand(words[0], arg) && !EditorCommand(words[0], arg) && !ControlCommand(words[0], arg)) Console.WriteLine("unknown command " + words[0]); break;
			}
		}
		Console.WriteLine("quit");
	}

	static void Frames(int n) { for (int i = 0; i < n && !Player.QuitRequested; i++) Player.Frame(); }
	static void Unanswered(bool unanswered, string message) { if (unanswered) Console.WriteLine(message); }

	/// Aims the mouse at the named element through the camera that sees its layer, then presses and releases the button.
	static void Click(string name, KeyCode button)
	{
		GameObject go = GameObject.Find(name);
		if (!go) { Console.WriteLine("no element " + name); return; }
		Camera cam = Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().Where(c => c.enabled && (c.cullingMask & (1 << go.layer)) != 0)
			.OrderByDescending(c => c.depth).FirstOrDefault();
		if (!cam) { Console.WriteLine("no camera sees " + name); return; }
		Vector3 point = go.collider ? go.collider.bounds.center : go.transform.position;
		Input.mousePosition = cam.WorldToScreenPoint(point);
		Press(button);
	}

	/// Holds a key or mouse button down for one frame and lets it go the next.
	static void Press(KeyCode key) { Input.SetKey(key, true); Frames(1); Input.SetKey(key, false); Frames(1); }

	/// Prints a pixel of the texture NAME that a Value or a Texture2DProcessor writes into: `NAME X Y`, and the face for a cube map.
	static void Pixel(string[] a)
	{
		Texture t = Object.FindObjectsOfTypeIncludingAssets(typeof(Value)).Cast<Value>().SelectMany(v => v.MapToTextures).Select(m => m.TargetTexture)
			.Concat(Object.FindObjectsOfType(typeof(Texture2DProcessor)).Cast<Texture2DProcessor>().Select(p => p.TargetImage)).FirstOrDefault(x => x && x.name == a[0]);
		if (!t) { Console.WriteLine("no texture " + a[0]); return; }
		int x0 = int.Parse(a[1]), y0 = int.Parse(a[2]);
		Color c = t is Cubemap ? ((Cubemap)t).GetPixel((CubemapFace)Enum.Parse(typeof(CubemapFace), a[3]), x0, y0) : ((Texture2D)t).GetPixel(x0, y0);
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "pixel {0}: {1:0.###} {2:0.###} {3:0.###} {4:0.###}", string.Join(" ", a), c.r, c.g, c.b, c.a));
	}

	/// Prints what the object NAME (the newest in the scene by that name, else a prefab or an inactive one) holds: whether
	/// it is active, its light, camera, animation states (with the time of each playing one), audio sources, particles and
	/// materials with the properties named after it (`NAME _Prop ...`; a colour where the material holds one, else a
	/// number), a render queue set apart from the shader's and a movie texture; then where it is, faces and its scale.
	static void Show(string arg)
	{
		int i = arg.IndexOf(" _");
		string name = i < 0 ? arg : arg.Substring(0, i);
		string[] properties = i < 0 ? new string[0] : arg.Substring(i + 1).Split(' ');
		GameObject go = Object.FindObjectsOfType(typeof(GameObject)).Reverse().Concat(Object.FindObjectsOfTypeIncludingAssets(typeof(GameObject))).Cast<GameObject>().FirstOrDefault(g => g.name == name);
		if (!go) { Console.WriteLine("no object " + name); return; }
		CultureInfo ci = CultureInfo.InvariantCulture;
		Console.WriteLine("object " + go.name + ": " + (go.active ? "active" : "inactive"));
		if (go.light) Console.WriteLine(string.Format(ci, "  light intensity {0:0.###}", go.light.intensity));
		if (go.camera) Console.WriteLine(string.Format(ci, "  camera fov {0:0.###}", go.camera.fov));
		BaseGameManager gm = go.GetComponent<BaseGameManager>();
		if (gm) foreach (var e in gm.NamedColors.Dictionary) Console.WriteLine(string.Format(ci, "  named colour {0} {1:0.###} {2:0.###} {3:0.###} {4:0.###}", e.Key, e.Value.r, e.Value.g, e.Value.b, e.Value.a));
		if (gm) foreach (var e in gm.NamedFloats.Dictionary) Console.WriteLine(string.Format(ci, "  named float {0} {1:0.###}", e.Key, e.Value));
		if (go.animation) foreach (AnimationState s in go.animation)
			{
				Console.WriteLine(string.Format(ci, "  animation {0} speed {1:0.###}", s.name, s.speed));
				Console.WriteLine(string.Format(ci, s.enabled ? "    playing at {0:0.###} of {1:0.###}, layer {2}, weight {3:0.###}" : "    stopped at {0:0.###} of {1:0.###}", s.time, s.length, s.layer, s.weight));
			}
		foreach (AudioSource s in go.GetComponents<AudioSource>())
			Console.WriteLine(string.Format(ci, "  audio {0}: {1}, volume {2:0.###}{3}", s.clip ? s.clip.name : "none", s.isPlaying ? "playing" : "stopped", s.volume, s.loop ? ", looping" : ""));
		if (go.particleEmitter)
			Console.WriteLine(string.Format(ci, "  particles {0}:{1}", go.particleEmitter.particleCount,
				string.Concat(go.particleEmitter.particles.Select(q => string.Format(ci, " ({0:0.##}, {1:0.##}, {2:0.##}) size {3:0.###}", q.position.x, q.position.y, q.position.z, q.size)))));
		if (go.renderer) foreach (Material m in go.renderer.sharedMaterials)
			{
				string line = "  material " + m.name + ": shader " + m.shader.name;
				foreach (string p in properties.Where(m.HasProperty))
				{
					Color c = m.GetColor(p);
					line += c == default(Color) ? string.Format(ci, ", {0} {1:0.###}", p, m.GetFloat(p)) : string.Format(ci, ", {0} {1:0.###} {2:0.###} {3:0.###} {4:0.###}", p, c.r, c.g, c.b, c.a);
				}
				Console.WriteLine(line);
				if (m.renderQueue != m.shader.renderQueue) Console.WriteLine("    render queue " + m.renderQueue);
				if (m.mainTexture is MovieTexture) Console.WriteLine("    movie " + m.mainTexture.name + (((MovieTexture)m.mainTexture).isPlaying ? " playing" : " stopped") + (((MovieTexture)m.mainTexture).loop ? ", looping" : ""));
			}
		Console.WriteLine("  at " + go.transform.position + ", facing " + go.transform.forward + ", scale " + go.transform.localScale);
	}

	/// Prints the position (and scale when not one) of each object in the scene whose name starts with the given name.
	static void Where(string name)
	{
		foreach (Transform t in Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>())
			if (t.gameObject.active && t.name.StartsWith(name)) Console.WriteLine("  " + t.name + " at " + t.position + (t.localScale == Vector3.one ? "" : " scale " + t.localScale));
	}

	/// Prints the colour of each material the named element is drawn with (red, green, blue, alpha).
	static void Colors(string name)
	{
		GameObject go = GameObject.Find(name);
		if (!go || !go.renderer) { Console.WriteLine("no element " + name); return; }
		foreach (Material m in go.renderer.sharedMaterials)
			Console.WriteLine("color " + name + ": " + string.Join(" ", new[] { m.color.r, m.color.g, m.color.b, m.color.a }.Select(c => c.ToString("0.##", CultureInfo.InvariantCulture))));
	}

	/// Calls a method on a scene object by message, with a text argument, as the page that hosts the game does.
	static void Send(string[] words)
	{
		GameObject go = GameObject.Find(words[0]);
		if (!go) { Console.WriteLine("no object " + words[0]); return; }
		go.SendMessage(words.Length > 1 ? words[1] : "", words.Length > 2 ? words[2] : "");
	}

	/// Prints the GUI drawn in the last frame and the text of every visible TextMesh.
	static void Screen()
	{
		Console.WriteLine("screen:");
		foreach (string line in GUI.Drawn) Console.WriteLine("  " + line);
		foreach (TextMesh t in Object.FindObjectsOfType(typeof(TextMesh)).Cast<TextMesh>())
			if (!t.renderer || t.renderer.enabled) Console.WriteLine("  text " + t.name + ": " + t.text);
		HudParts();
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
