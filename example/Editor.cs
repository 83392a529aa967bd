// The host's part in the editor's place: `edit NAME` selects the object NAME (a scene object, else an asset) and, when it
// has an editor GUI, shows that GUI in every frame's GUI passes, as the engine's inspector and editor windows would; an
// object without one (a path node) is selected while the window keeps what it shows. The Edit hooks are set as the
// editor sets them: the selection, object fields and enum popups (a button showing the value; pressed, it lists the
// choices as buttons), and the changed mark, which the log shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LandaVel;
using UnityEngine;
using Object = UnityEngine.Object;

static partial class Program
{
	/// Runs the command if it is `edit`; false if it is another.
	static bool EditorCommand(string command, string arg)
	{
		if (command != "edit") return false;
		Object target = GameObject.Find(arg);
		if (!target) target = Object.FindObjectsOfTypeIncludingAssets(typeof(GameObject)).Concat(Object.FindObjectsOfTypeIncludingAssets(typeof(ScriptableObject)))
			.FirstOrDefault(o => o.name == arg);
		if (!target) { Console.WriteLine("no object " + arg); return true; }
		EditorWindow.Open(target);
		Frames(1);
		return true;
	}
}

/// The editor window: draws the editor GUI of the object it shows in each GUI pass.
class EditorWindow : MonoBehaviour
{
	static readonly string[] Methods = { "OnGUIEditorWindow", "OnInspectorGUI" };
	static Object Shown;
	static GameObject Selected;
	static int Field, Picking = -1;

	internal static void Open(Object target)
	{
		Selected = target as GameObject;
		if (EditorGUI(target).Any() && target != Shown) { Shown = target; Picking = -1; }
		if (!FindObjectOfType(typeof(EditorWindow))) new GameObject("EditorWindow").AddComponent<EditorWindow>();
		// The editor's resources: the unit formation prefabs that the wave editor offers.
		if (!EditorResources.Primary)
		{
			Player.BuildingAssets = true;
			new GameObject("EditorResources").AddComponent<EditorResources>();
			Player.BuildingAssets = false;
		}
		EditorResources.Primary.GameObjects = FindObjectsOfTypeIncludingAssets(typeof(UnitFormation)).Except(FindObjectsOfType(typeof(UnitFormation)))
			.Select(f => ((Component)f).gameObject).ToList();
		if (Edit._ChangedDelegate != null) return;
		Edit._GetSelectedObjectsListDelegate = () => Selected ? new List<Object> { Selected } : new List<Object>();
		Edit._ObjectFieldDelegate = (current, type, label) => Pick((label == "" ? "" : label + ": ") + (current ? current.name : "None") + " (" + type.Name + ")",
			current, new Object[] { null }.Concat(FindObjectsOfTypeIncludingAssets(type)), o => o ? o.name : "None");
		Edit._ENumPopupDelegate = (selected, label) => Pick(label + ": " + selected, selected, Enum.GetValues(selected.GetType()).Cast<Enum>(), e => e.ToString());
		Edit._ChangedDelegate = (objects, undo) => Debug.Log("changed: " + string.Join(", ", objects.Select(o => o ? o.name : "null")) + (undo ? " (undo step)" : ""));
	}

	/// The editor GUI the object holds: its own editor methods, or each component's and a layout surface's grid.
	static IEnumerable<Action> EditorGUI(Object target)
	{
		GameObject go = target as GameObject;
		foreach (object o in go ? go.GetComponents<Component>() : new object[] { target })
		{
			MethodInfo m = Methods.Select(n => o.GetType().GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null))
				.FirstOrDefault(x => x != null);
			if (m != null) yield return () => m.Invoke(o, null);
			// An asset's inspector shows its settings below its own GUI, as the engine's inspector does.
			if (m != null && m.Name == "OnInspectorGUI" && !go) yield return () => Inspect(o, 0);
			if (o is LayoutSurface) yield return () => ((LayoutSurface)o).LayoutData.OnEditGUI((Object)o);
		}
	}

	void OnGUI()
	{
		Field = 0;
		if (!Shown) return;
		foreach (Action draw in EditorGUI(Shown))
			try { draw(); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
	}

	/// Draws the settings of o that can be set: colours (a slider a channel), numbers (a slider from 0 to 1), switches
	/// and choices, through the setters that tell of a change; then the same of each entry in its lists.
	static void Inspect(object o, int depth)
	{
		foreach (PropertyInfo p in o.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
			.Where(p => p.CanRead && p.GetSetMethod() != null && p.DeclaringType.Assembly != typeof(Object).Assembly && p.GetIndexParameters().Length == 0))
		{
			object v = p.GetValue(o), n = v;
			if (v is Color)
			{
				Color c = (Color)v;
				GUILayout.Label(p.Name);
				Func<float, float> slider = x => GUILayout.HorizontalSlider(x, 0, 1);
				n = new Color(slider(c.r), slider(c.g), slider(c.b), slider(c.a));
			}
			else if (v is float) { GUILayout.Label(p.Name); n = GUILayout.HorizontalSlider((float)v, 0, 1); }
			else if (v is bool) n = GUILayout.Toggle((bool)v, p.Name);
			else if (v is Enum) n = Edit.ENumPopup((Enum)v, p.Name);
			else if (typeof(Object).IsAssignableFrom(p.PropertyType)) n = Edit._ObjectFieldDelegate((Object)v, p.PropertyType, p.Name);
			if (!Equals(n, v)) p.SetValue(o, n);
		}
		if (depth > 0) return;
		foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType) && f.FieldType.IsClass))
		{
			object v = f.GetValue(o);
			if (v is System.Collections.IList) foreach (object e in (System.Collections.IList)v) { GUILayout.Label((e.GetType().GetProperty("Name")?.GetValue(e) ?? e.GetType().Name).ToString()); Inspect(e, depth + 1); }
			else if (v != null && f.FieldType.IsDefined(typeof(SerializableAttribute), false)) Inspect(v, depth);
		}
	}

	/// A field showing text; pressed, it opens the list of choices below it, and the choice pressed is its new value.
	static T Pick<T>(string text, T current, IEnumerable<T> choices, Func<T, string> name)
	{
		int field = Field++;
		if (GUILayout.Button(text)) Picking = Picking == field ? -1 : field;
		if (Picking != field) return current;
		foreach (T choice in choices.ToList())
			if (GUILayout.Button(name(choice))) { Picking = -1; return choice; }
		return current;
	}
}
