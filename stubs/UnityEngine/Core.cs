// Stand-in for the engine's object model, frame loop, scenes, input, time, prefs, logging and web requests (UnityEngine).
// The host program drives it through Player: it registers scene builders by name and calls Player.Frame() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace UnityEngine.Serialization { public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } } }

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer, OSXWebPlayer, WindowsWebPlayer }
	public enum KeyCode { None, A, D, P, R, S, W, Space, Return, Escape, LeftShift, Mouse0, Mouse1, Mouse2, LeftControl }

	public class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	public class ExecuteInEditMode : Attribute { }
	public class SerializeField : Attribute { }
	public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
	public class PropertyAttribute : Attribute { }
	public class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }

	public partial class Object
	{
		static int NextID;
		readonly int ID = ++NextID;
		internal bool Destroyed;
		string _Name = "";
		public virtual string name { get { return _Name; } set { _Name = value; } }
		public int GetInstanceID() { return ID; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && !this; }
		public override int GetHashCode() { return ID; }

		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.Destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return !Alive(a) && !Alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0); }
		public static void Destroy(Object obj, float t) { if (obj) Player.Destroy(obj, Time.time + t); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DestroyImmediate(Object obj) { if (obj) Player.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.KeepOnLoad = true;
		}

		public static Object Instantiate(Object original) { return Player.Clone(original); }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		/// <summary>
		/// Unlike Unity, where typeof(Object) also finds every loaded component and asset, here
		/// typeof(Object) and typeof(GameObject) both give only the GameObjects: Player.Find
		/// returns before it gathers any component.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type) { return Player.Find(type, false); }
		public static Object[] FindSceneObjectsOfType(Type type) { return Player.Find(type, false); }
		public static Object[] FindObjectsOfTypeIncludingAssets(Type type) { return Player.Find(type, true); }
	}

	public partial class Component : Object
	{
		internal GameObject Owner;
		internal bool Awoken, Started;
		public GameObject gameObject { get { return Owner; } }
		public Transform transform { get { return Owner ? Owner.transform : null; } }
		public override string name { get { return Owner ? Owner.name : base.name; } set { if (Owner) Owner.name = value; } }
		public T GetComponent<T>() where T : Component { return Owner.GetComponent<T>(); }
		public Component GetComponent(string type) { return Owner.GetComponent(type); }
		public T[] GetComponents<T>() where T : Component { return Owner.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return Owner.GetComponents(type); }
		public T GetComponentInChildren<T>() where T : Component { return Owner.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return Owner.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return Owner.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Owner.GetComponentsInChildren(type, includeInactive); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Owner.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Owner.BroadcastMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Owner.BroadcastMessage(methodName, null, options); }
		public Animation animation { get { return Owner.animation; } }
		public Renderer renderer { get { return Owner.renderer; } }
		public Rigidbody rigidbody { get { return Owner.rigidbody; } }
		public Camera camera { get { return Owner.camera; } }
		public Collider collider { get { return Owner.collider; } }
		public ParticleEmitter particleEmitter { get { return Owner.particleEmitter; } }
		internal bool Runs { get { return !(this is Behaviour) || ((Behaviour)this).enabled; } }
	}

	public partial class Behaviour : Component
	{
		bool _Enabled = true;
		public bool enabled
		{
			get { return _Enabled; }
			set
			{
				if (_Enabled == value) return;
				_Enabled = value;
				if (Awoken && Owner && Owner.active) Player.Send(this, value ? "OnEnable" : "OnDisable", null, false);
			}
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> Routines = new List<Coroutine>();
		/// <summary>
		/// Unity refuses to start a coroutine on an inactive GameObject and logs an error; this
		/// stub starts it anyway and runs it at once up to its first yield.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) { return Player.Start(this, routine); }
		public void StopAllCoroutines() { foreach (Coroutine c in Routines) c.Done = true; }
		/// <summary>
		/// The delayed call runs as a coroutine, so StopAllCoroutines or deactivating the
		/// GameObject cancels it here, while in Unity only CancelInvoke does; a method name that
		/// isn't found is skipped without an error.
		/// </summary>
		public void Invoke(string methodName, float time) { StartCoroutine(Invoking(methodName, time)); }
		IEnumerator Invoking(string methodName, float time)
		{
			yield return new WaitForSeconds(time);
			Player.Invoke(this, methodName, null, true);
		}
	}

	public partial class ScriptableObject : Object
	{
		public ScriptableObject() { Player.Assets.Add(this); }
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			Player.Invoke(o, "Awake", null, false);
			Player.Invoke(o, "OnEnable", null, false);
			return o;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	public partial class GameObject : Object
	{
		internal List<Component> Components = new List<Component>();
		internal bool KeepOnLoad, IsAsset, Awoken;
		bool _Active = true;
		public string tag = "Untagged";
		public int layer;
		public bool isStatic;
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			IsAsset = Player.BuildingAssets;
			Awoken = !IsAsset && !Player.Loading;
			transform = (Transform)AddComponent(typeof(Transform));
			Player.Objects.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		internal bool InScene { get { return !Destroyed && !(transform ? transform.root.gameObject : this).IsAsset; } }
		public bool active
		{
			get { return _Active; }
			set
			{
				if (_Active == value) return;
				_Active = value;
				if (!InScene || Player.Loading) return;
				if (value && !Awoken) { Player.Awake(this); return; }
				foreach (Component c in Components.ToArray()) if (c.Awoken && c.Runs) Player.Send(c, value ? "OnEnable" : "OnDisable", null, false);
				if (!value) foreach (MonoBehaviour m in Components.OfType<MonoBehaviour>()) m.StopAllCoroutines();
			}
		}
		public void SetActiveRecursively(bool state) { foreach (Transform t in transform.Hierarchy()) t.gameObject.active = state; }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.Owner = this;
			Components.Add(c);
			if (InScene && !Player.Loading && Awoken && active) Player.AwakeComponent(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return Components.FirstOrDefault(c => !c.Destroyed && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return Components.FirstOrDefault(c => !c.Destroyed && c.GetType().Name == type); }
		public Component[] GetComponents(Type type) { return Components.Where(c => !c.Destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() where T : Component { return Components.OfType<T>().Where(c => !c.Destroyed).ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return transform.Hierarchy().Where(t => includeInactive || t.gameObject.active).SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type).FirstOrDefault(); }
		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }

		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (Component c in Components.ToArray()) received |= Player.Send(c, methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
		}
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored: each object in the hierarchy gets
			// DontRequireReceiver, so unlike Unity no error is logged when nothing receives the
			// message.
			foreach (Transform t in transform.Hierarchy().ToArray()) if (t.gameObject.active) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject go in Player.Objects.ToArray())
			{
				if (!go.InScene || !go.active || go.name != path[path.Length - 1]) continue;
				Transform t = go.transform;
				int i = path.Length - 2;
				for (; i >= 0 && t.parent && t.parent.name == path[i]; i--) t = t.parent;
				if (i < 0 && (!name.StartsWith("/") || !t.parent)) return go;
			}
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag) { return Player.Objects.Where(g => g.InScene && g.active && g.tag == tag).ToArray(); }
	}

	public partial class Transform : Component, IEnumerable
	{
		Transform _Parent;
		internal List<Transform> Children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public IEnumerator GetEnumerator() { return Children.ToList().GetEnumerator(); }
		internal IEnumerable<Transform> Hierarchy() { yield return this; foreach (Transform c in Children.ToArray()) foreach (Transform t in c.Hierarchy()) yield return t; }

		public Transform parent
		{
			get { return _Parent; }
			set
			{
				Vector3 p = position; Quaternion r = rotation; Vector3 s = lossyScale;
				if (_Parent) _Parent.Children.Remove(this);
				_Parent = value;
				if (value) value.Children.Add(this);
				position = p; rotation = r;
				Vector3 ps = value ? value.lossyScale : Vector3.one;
				localScale = new Vector3(ps.x != 0 ? s.x / ps.x : s.x, ps.y != 0 ? s.y / ps.y : s.y, ps.z != 0 ? s.z / ps.z : s.z);
			}
		}
		public Transform root { get { return _Parent ? _Parent.root : this; } }
		public int childCount { get { return Children.Count; } }
		public Transform GetChild(int index) { return Children[index]; }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string n in name.Split('/')) if (t) t = t.Children.FirstOrDefault(c => c.name == n);
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }

		public Matrix4x4 localToWorldMatrix { get { Matrix4x4 m = Matrix4x4.TRS(localPosition, localRotation, localScale); return _Parent ? _Parent.localToWorldMatrix * m : m; } }
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
		public Vector3 position
		{
			get { return _Parent ? _Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition) : localPosition; }
			set { localPosition = _Parent ? _Parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value; }
		}
		public Quaternion rotation
		{
			get { return _Parent ? _Parent.rotation * localRotation : localRotation; }
			set { localRotation = _Parent ? Quaternion.Inverse(_Parent.rotation) * value : value; }
		}
		public Vector3 lossyScale { get { return _Parent ? Vector3.Scale(_Parent.lossyScale, localScale) : localScale; } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public void RotateAroundLocal(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis); }
		public void LookAt(Transform target) { LookAt(target.position); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { if (worldPosition != position) rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }
	}

	public partial class TrackedReference { public static implicit operator bool(TrackedReference r) { return !ReferenceEquals(r, null); } }
	public partial class YieldInstruction { }
	public partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal Stack<IEnumerator> Routine = new Stack<IEnumerator>();
		internal object Waiting;
		internal bool Done;
		internal int Frame;
	}
	public partial class WaitForSeconds : YieldInstruction { internal float Seconds; public WaitForSeconds(float seconds) { Seconds = seconds; } }
	public partial class WaitForEndOfFrame : YieldInstruction { }

	public static partial class Time
	{
		public static int frameCount { get; internal set; }
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		/// <summary>
		/// Advances by Player.FrameTime each frame rather than by wall-clock time as in Unity, and
		/// is not scaled by timeScale; with timeScale 1 it stays equal to Time.time.
		/// </summary>
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale = 1;
	}

	public static partial class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Fixed whatever the host machine is, where Unity reports the platform the player actually
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string absoluteURL { get { return ""; } }
		public static void LoadLevel(string name) { Player.PendingLevel = name; Player.PendingAdditive = false; }
		public static void LoadLevelAdditive(string name) { Player.PendingLevel = name; Player.PendingAdditive = true; }
		public static float GetStreamProgressForLevel(string levelName) { return 1; }
		/// <summary>
		/// Only sets Player.QuitRequested for the host to read, where Unity closes the player.
		/// </summary>
		public static void Quit() { Player.QuitRequested = true; }
		// No page hosts the game: what would go to the page is printed.
		public static void ExternalCall(string functionName, params object[] args) { Debug.Log("ExternalCall " + functionName + "(" + string.Join(", ", args) + ")"); }
		public static void ExternalEval(string script) { Debug.Log("ExternalEval " + script); }
	}

	public static partial class Screen
	{
		/// <summary>
		/// Fixed at 1024x768, where Unity reports the current window or screen size; setting
		/// fullScreen changes neither value.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static bool fullScreen;
		public static bool lockCursor;
		public static bool showCursor = true;
	}

	public static partial class Input
	{
		static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Was = new HashSet<KeyCode>(), Now = new HashSet<KeyCode>();
		static Vector3 MousePosition;
		/// A locked cursor stays at the centre of the screen.
		public static Vector3 mousePosition { get { return Screen.lockCursor ? new Vector3(Screen.width / 2, Screen.height / 2, 0) : MousePosition; } set { MousePosition = value; } }
		public static void SetKey(KeyCode key, bool down) { if (down) Held.Add(key); else Held.Remove(key); }
		internal static void NextFrame() { Was.Clear(); Was.UnionWith(Now); Now.Clear(); Now.UnionWith(Held); }
		public static bool GetKey(KeyCode key) { return Now.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return Now.Contains(key) && !Was.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !Now.Contains(key) && Was.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
		/// The host moves an axis ("Mouse X", "Mouse Y") by setting it; it holds until set again.
		public static void SetAxis(string axisName, float value) { Axes[axisName] = value; }
		public static float GetAxis(string axisName) { float v; return Axes.TryGetValue(axisName, out v) ? v : 0; }
	}

	public static partial class PlayerPrefs
	{
		static Dictionary<string, string> Values;
		static string FilePath { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? Path.Combine(Path.GetTempPath(), "playerprefs.txt"); } }
		static Dictionary<string, string> Prefs
		{
			get
			{
				if (Values != null) return Values;
				Values = new Dictionary<string, string>();
				if (File.Exists(FilePath))
					foreach (string line in File.ReadAllLines(FilePath))
					{
						int i = line.IndexOf('\t');
						if (i > 0) Values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
					}
				return Values;
			}
		}
		static void Set(string key, string value)
		{
			string old;
			if (Prefs.TryGetValue(key, out old) && old == value) return;
			Prefs[key] = value;
			// Every change rewrites the whole file at once, where Unity writes its prefs only on
			// quit or an explicit save; a value that is set again unchanged costs no write.
			File.WriteAllLines(FilePath, Prefs.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
		}
		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value.ToString()); }
		public static void SetFloat(string key, float value) { Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static string GetString(string key, string defaultValue = "") { string v; return Prefs.TryGetValue(key, out v) ? v : defaultValue; }
		public static int GetInt(string key, int defaultValue = 0) { int v; return int.TryParse(GetString(key), out v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0)
		{
			float v;
			return float.TryParse(GetString(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}
		/// <summary>
		/// Also deletes the file, so the next read starts from an empty store.
		/// </summary>
		public static void DeleteAll() { Prefs.Clear(); File.Delete(FilePath); }
	}

	public static partial class Debug
	{
		public static Action<string> Output = Console.WriteLine;
		public static void Log(object message) { Output("log: " + message); }
		public static void LogWarning(object message) { Output("warning: " + message); }
		public static void LogError(object message) { Output("error: " + message); }
		public static void LogException(Exception e) { Output("exception: " + e); }
	}

	public static partial class Resources
	{
		public static Object[] FindObjectsOfTypeAll(Type type) { return Player.Find(type, true); }
	}

	public partial struct LayerMask
	{
		static readonly List<string> Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "RE HUD", "RE GUI", "Projectile", "FinalTransparency", "Glow" };
		public int value;
		public static int NameToLayer(string layerName) { return Names.IndexOf(layerName); }
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
	}

	public partial class WWW
	{
		static readonly HttpClient Client = new HttpClient();
		readonly System.Threading.Tasks.Task<byte[]> Request;
		string _Error;
		public string url { get; private set; }
		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, WWWForm form) : this(url, form.data) { }
		public WWW(string url, byte[] postData)
		{
			this.url = url;
			Request = Fetch(url, postData);
		}
		async System.Threading.Tasks.Task<byte[]> Fetch(string url, byte[] postData)
		{
			try
			{
				HttpResponseMessage r;
				if (postData == null) r = await Client.GetAsync(url);
				else
				{
					ByteArrayContent content = new ByteArrayContent(postData);
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
					r = await Client.PostAsync(url, content);
				}
				byte[] body = await r.Content.ReadAsByteArrayAsync();
				if (!r.IsSuccessStatusCode) _Error = (int)r.StatusCode + " " + r.ReasonPhrase;
				return body;
			}
			catch (Exception e) { _Error = e.Message; return new byte[0]; }
		}
		// The frames run on simulated time, so a reply takes no frames: the first check waits for it.
		public bool isDone { get { Request.Wait(); return true; } }
		public string error { get { return isDone ? _Error : null; } }
		public byte[] bytes { get { return isDone ? Request.Result : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public string data { get { return text; } }
		// A PNG reply gives a blank texture of the image's size (read from its header), anything else an 8x8 one.
		public Texture2D texture
		{
			get
			{
				byte[] b = bytes;
				bool png = b.Length > 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
				Texture2D t = png ? new Texture2D(b[18] << 8 | b[19], b[22] << 8 | b[23]) : new Texture2D(8, 8);
				t.name = url;
				return t;
			}
		}
	}

	public partial class WWWForm
	{
		readonly StringBuilder Fields = new StringBuilder();
		public void AddField(string fieldName, string value)
		{
			if (Fields.Length > 0) Fields.Append('&');
			Fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(Fields.ToString()); } }
	}

	public partial class TextAsset : Object
	{
		public TextAsset() { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; } = "";
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
	}

	/// The player: the frame loop, the scenes by name, object lookups, messages and coroutines.
	/// The host registers scene builders with AddLevel, loads the first with Application.LoadLevel and calls Frame().
	public static class Player
	{
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<Object> Assets = new List<Object>();
		static readonly Dictionary<string, Action> Levels = new Dictionary<string, Action>();
		static readonly List<KeyValuePair<Object, float>> Doomed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		internal static string PendingLevel;
		internal static bool PendingAdditive, Loading;
		static float FixedTime;
		public static bool BuildingAssets;
		public static bool QuitRequested;
		public static float FrameTime = 1 / 30f;

		public static void AddLevel(string name, Action build) { Levels[name] = build; }

		/// Runs one frame: time and input, a pending scene load, Start, FixedUpdate steps, Update, coroutines,
		/// LateUpdate, the GUI passes, end-of-frame coroutines, then the destruction of what was destroyed.
		public static void Frame()
		{
			Time.frameCount++;
			Time.realtimeSinceStartup += FrameTime;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Input.NextFrame();
			LoadPending();
			List<Component> live = Live();
			// What a Start instantiates starts in the same pass, before any Update.
			for (List<Component> todo = live; todo.Count > 0; todo = Live().Where(Startable).ToList())
				foreach (Component c in todo) if (Startable(c)) { c.Started = true; Send(c, "Start", null, false); }
			float dt = Time.deltaTime;
			Time.deltaTime = Time.fixedDeltaTime;
			for (; FixedTime + Time.fixedDeltaTime <= Time.time; FixedTime += Time.fixedDeltaTime)
				foreach (Component c in live) if (Runs(c)) Send(c, "FixedUpdate", null, false);
			Time.deltaTime = dt;
			foreach (Component c in live) if (Runs(c)) Send(c, "Update", null, false);
			Resume(false);
			foreach (Component c in live) if (Runs(c)) Send(c, "LateUpdate", null, false);
			GUI.RunFrame(() => { foreach (Component c in Live()) if (c is MonoBehaviour && Runs(c)) Send(c, "OnGUI", null, false); });
			Resume(true);
			foreach (KeyValuePair<Object, float> d in Doomed.ToArray()) if (d.Value <= Time.time) { Doomed.Remove(d); DestroyNow(d.Key); }
		}

		/// Not yet started, and not destroyed before its Start (a component destroyed then never starts).
		static bool Startable(Component c) { return !c.Started && Runs(c) && !Doomed.Any(d => d.Value <= Time.time && (d.Key == c || d.Key == c.Owner)); }
		static List<Component> Live() { return Objects.Where(g => g.InScene && g.active && g.Awoken).SelectMany(g => g.Components).ToList(); }
		static bool Runs(Component c) { return !c.Destroyed && c.Owner && c.Owner.active && c.Runs && c.Awoken; }

		static void LoadPending()
		{
			if (PendingLevel == null) return;
			string name = PendingLevel;
			PendingLevel = null;
			Action build;
			if (!Levels.TryGetValue(name, out build)) { Debug.LogError("Level '" + name + "' couldn't be loaded because it is not registered"); return; }
			if (!PendingAdditive)
				foreach (GameObject go in Objects.ToArray()) if (go.InScene && !go.transform.parent && !go.KeepOnLoad) DestroyNow(go);
			int first = Objects.Count;
			Loading = true;
			try { build(); } finally { Loading = false; }
			Application.loadedLevelName = name;
			List<GameObject> built = Objects.Skip(first).ToList();
			foreach (GameObject go in built) foreach (Component c in go.Components) Serialized(c);
			foreach (GameObject go in built) if (go.InScene && go.active && !go.Awoken) Awake(go);
		}

		internal static void Awake(GameObject go)
		{
			go.Awoken = true;
			foreach (Component c in go.Components.ToArray()) if (!c.Awoken) AwakeComponent(c);
		}
		internal static void AwakeComponent(Component c)
		{
			c.Awoken = true;
			Send(c, "Awake", null, false);
			if (c.Runs && !c.Destroyed) Send(c, "OnEnable", null, false);
		}

		internal static void Destroy(Object obj, float when) { Doomed.Add(new KeyValuePair<Object, float>(obj, when)); }
		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			GameObject go = obj as GameObject ?? (obj as Transform)?.gameObject;
			if (go)
			{
				foreach (Transform t in go.transform.Hierarchy().Reverse().ToArray())
				{
					foreach (Component c in t.gameObject.Components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
					t.Destroyed = t.gameObject.Destroyed = true;
					Objects.Remove(t.gameObject);
				}
				if (go.transform.parent) go.transform.parent.Children.Remove(go.transform);
				return;
			}
			if (obj is Component) DestroyComponent((Component)obj);
			obj.Destroyed = true;
			Assets.Remove(obj);
		}
		static void DestroyComponent(Component c)
		{
			if (c.Awoken && c.Owner.active && c.Runs) Send(c, "OnDisable", null, false);
			if (c.Awoken) Send(c, "OnDestroy", null, false);
			if (c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
			c.Destroyed = true;
			c.Owner.Components.Remove(c);
		}

		internal static Object[] Find(Type type, bool includingAssets)
		{
			IEnumerable<GameObject> gos = Objects.Where(g => !g.Destroyed && (includingAssets || g.InScene && g.active));
			if (type == typeof(GameObject) || type == typeof(Object)) return gos.Cast<Object>().ToArray();
			IEnumerable<Object> found = gos.SelectMany(g => g.Components).Where(c => !c.Destroyed && type.IsInstanceOfType(c));
			return found.Concat(Assets.Where(a => !a.Destroyed && type.IsInstanceOfType(a))).ToArray();
		}

		static MethodInfo Method(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			MethodInfo m;
			if (Methods.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return Methods[key] = m;
		}

		/// Calls the method named like the message on the object, the most-derived declaration winning; an IEnumerator it returns runs as a coroutine.
		internal static object Invoke(Object target, string name, object value, bool withArgument)
		{
			MethodInfo m = Method(target.GetType(), name);
			if (m == null) return null;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { withArgument || value != null ? value : null };
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}
		internal static bool Send(Component c, string name, object value, bool withArgument)
		{
			if (Method(c.GetType(), name) == null) return false;
			object r = Invoke(c, name, value, withArgument);
			if (r is IEnumerator && c is MonoBehaviour) Start((MonoBehaviour)c, (IEnumerator)r);
			return true;
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { Owner = owner };
			c.Routine.Push(routine);
			owner.Routines.Add(c);
			Step(c);
			return c;
		}
		static void Step(Coroutine c)
		{
			while (!c.Done)
			{
				if (!c.Owner || !c.Owner.gameObject) { c.Done = true; break; }
				IEnumerator e = c.Routine.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception x) { Debug.LogException(x); more = false; c.Routine.Clear(); c.Done = true; break; }
				if (!more) { c.Routine.Pop(); if (c.Routine.Count == 0) c.Done = true; continue; }
				object w = e.Current;
				if (w is IEnumerator) { c.Routine.Push((IEnumerator)w); continue; }
				c.Frame = Time.frameCount;
				c.Waiting = w is WaitForSeconds ? (object)(Time.time + ((WaitForSeconds)w).Seconds) : w;
				break;
			}
			if (c.Done && c.Owner) c.Owner.Routines.Remove(c);
		}
		static void Resume(bool endOfFrame)
		{
			foreach (MonoBehaviour m in Objects.Where(g => g.InScene && g.active).SelectMany(g => g.Components.OfType<MonoBehaviour>()).ToList())
				foreach (Coroutine c in m.Routines.ToArray())
				{
					object w = c.Waiting;
					bool ready = endOfFrame ? w is WaitForEndOfFrame
						: !(w is WaitForEndOfFrame) && (w is float ? (float)w <= Time.time : w is WWW ? ((WWW)w).isDone : w is Coroutine ? ((Coroutine)w).Done : true);
					if (ready && !c.Done && (endOfFrame || c.Frame < Time.frameCount)) Step(c);
				}
		}

		/// Copies an object: a GameObject with its children and components, references into the copied hierarchy pointing into the copy.
		internal static Object Clone(Object original)
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (!source)
			{
				Object o = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, o, new Dictionary<object, object>(), 0);
				o.name = original.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<object, object>();
			bool wasBuilding = BuildingAssets;
			BuildingAssets = false;
			GameObject copy = CloneObject(source.transform, null, map);
			BuildingAssets = wasBuilding;
			copy.name = source.name + "(Clone)";
			foreach (var pair in map.ToArray()) if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map, 0);
			Transform tr = copy.transform;
			tr.localPosition = source.transform.position;
			tr.localRotation = source.transform.rotation;
			tr.localScale = source.transform.lossyScale;
			if (!Loading)
				foreach (Transform t in tr.Hierarchy().ToArray()) if (t.gameObject.active) Awake(t.gameObject);
			return original is Component ? (Object)map[original] : copy;
		}
		static GameObject CloneObject(Transform source, Transform parent, Dictionary<object, object> map)
		{
			GameObject s = source.gameObject;
			GameObject g = new GameObject(s.name) { tag = s.tag, layer = s.layer, isStatic = s.isStatic };
			g.active = s.active;
			map[s] = g;
			map[source] = g.transform;
			if (parent) { g.transform.parent = parent; }
			g.transform.localPosition = source.localPosition;
			g.transform.localRotation = source.localRotation;
			g.transform.localScale = source.localScale;
			foreach (Component c in s.Components) if (!(c is Transform) && !c.Destroyed)
				{
					Component n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.Owner = g;
					g.Components.Add(n);
					map[c] = n;
					if (c is Behaviour) ((Behaviour)n).enabled = ((Behaviour)c).enabled;
				}
			foreach (Transform child in source.Children) CloneObject(child, g.transform, map);
			return g;
		}

		static readonly Type[] Infrastructure = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(GameObject), typeof(Transform) };
		static bool Engine(Type t) { return t.Assembly == typeof(Object).Assembly; }
		/// The fields the engine's serializer keeps: public or [SerializeField] ones of serializable types; a stand-in component keeps all of its own.
		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && !Infrastructure.Contains(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && (Engine(t) || !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType)))
						yield return f;
		}
		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || Engine(t) && !typeof(Delegate).IsAssignableFrom(t)
				|| t.IsSerializable && !t.IsGenericType && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t);
		}
		static bool IsPlainSerializable(Type t) { return t.IsSerializable && !Engine(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsValueType; }

		static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
			if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
		}
		static object CopyValue(object v, Type type, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object) { object m; return map.TryGetValue(v, out m) ? m : v; }
			// An animation state belongs to its Animation: the copy of that Animation gets a state of its own.
			AnimationState state = v as AnimationState;
			if (state != null) { object m; if (!map.TryGetValue(state, out m) && map.TryGetValue(state.owner, out m)) m = map[state] = state.CopyFor((Animation)m); return m ?? v; }
			if (depth > 7) return v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType && Engine(t)) return v;
			if (v is IDictionary)
			{
				IDictionary a = (IDictionary)v, b = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in a) b[e.Key] = CopyValue(e.Value, typeof(object), map, depth + 1);
				return b;
			}
			if (v is Array)
			{
				Array a = (Array)v, b = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) b.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map, depth + 1), i);
				return b;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList a = (IList)v, b = (IList)Activator.CreateInstance(t);
				foreach (object e in a) b.Add(CopyValue(e, t.GetGenericArguments()[0], map, depth + 1));
				return b;
			}
			if (t.IsValueType || IsPlainSerializable(t))
			{
				object n = t.IsValueType ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				if (!t.IsValueType) { ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null); if (ctor != null) n = ctor.Invoke(null); }
				foreach (FieldInfo f in SerializedFields(t)) f.SetValue(n, CopyValue(f.GetValue(v), f.FieldType, map, depth + 1));
				return n;
			}
			return v;
		}

		/// Gives a scene object what the engine's deserializer would: empty arrays and lists and new serializable objects where a field is null.
		static void Serialized(object o, int depth = 0)
		{
			if (depth > 7 || Engine(o.GetType())) return;
			foreach (FieldInfo f in SerializedFields(o.GetType()))
			{
				Type t = f.FieldType;
				object v = f.GetValue(o);
				if (v == null)
				{
					if (t == typeof(string)) v = "";
					else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
					else if (IsPlainSerializable(t) && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
						v = Activator.CreateInstance(t, true);
					if (v != null) f.SetValue(o, v);
				}
				if (v != null && IsPlainSerializable(v.GetType()) && !(v is IEnumerable)) Serialized(v, depth + 1);
				// Elements of serializable classes are never null either: the serializer creates each one.
				Type e = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
				if (v is IList && e != null && IsPlainSerializable(e) && !e.IsAbstract && !typeof(IEnumerable).IsAssignableFrom(e) && e.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					for (int i = 0; i < ((IList)v).Count; i++)
					{
						if (((IList)v)[i] == null) ((IList)v)[i] = Activator.CreateInstance(e, true);
						Serialized(((IList)v)[i], depth + 1);
					}
			}
		}
	}
}
