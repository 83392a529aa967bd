/*
 * Gives extension-method syntax to static helpers of Global, AdvancedMonoBehavior and Game. Every
 * member but DisableRendering passes its receiver as the first argument, hands on its other
 * arguments unchanged and returns what the static returns. The class holds no state and needs no
 * order of calls. DisableRendering is the one form with its own body, built on Global.OnBranch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LandaVel
{
	/// <summary>
	/// The extension forms the callers use, each forwarding to the static it is named after.
	/// </summary>
	internal static class ExtensionForms
	{
		internal static void OnBranch<T>(this GameObject o, Global.OnComponentDelegate<T> d) where T : Component { Global.OnBranch<T>(o, d); }
		internal static void OnBranchGO(this GameObject o, Global.OnObjectDelegate d) { Global.OnBranchGO(o, d); }
		internal static void OnBranchMaterials(this GameObject o, Global.OnMaterialDelegate d) { Global.OnBranchMaterials(o, d); }
		internal static void Colorize(this Material m, Color color) { Global.Colorize(m, color); }
		/// <summary>
		/// Overloads for a GameObject receiver and a Component receiver both go to
		/// AdvancedMonoBehavior, not Global, so a change to the lookup belongs there.
		/// </summary>
		internal static T Get<T>(this GameObject o) where T : Component { return AdvancedMonoBehavior.Get<T>(o); }
		internal static T Get<T>(this Component o) where T : Component { return AdvancedMonoBehavior.Get<T>(o); }
		/// <summary>
		/// A list receiver picks Global.Get instead, which returns one List&lt;T&gt; for all the
		/// sources.
		/// </summary>
		internal static List<T> Get<T>(this List<GameObject> sources) where T : Component { return Global.Get<T>(sources); }
		internal static GameObject InstantiateAsChild(this GameObject parent, GameObject objectToInstantiate) { return AdvancedMonoBehavior.InstantiateAsChild(parent, objectToInstantiate); }
		internal static List<GameObject> Children(this GameObject o) { return Global.Children(o); }
		internal static T Assure<T>(this GameObject o) where T : Component { return Global.Assure<T>(o); }
		internal static GameObject Scale(this GameObject o, Vector3 multiplier) { return Global.Scale(o, multiplier); }
		internal static List<AnimationState> PlayIfContains(this Animation a, string containedString, float crossFadeTime) { return Global.PlayIfContains(a, containedString, crossFadeTime); }
		internal static List<AnimationState> Filter(this Animation a, Global.DIsValid<AnimationState> d) { return Global.Filter(a, d); }
		internal static bool IsZero(this Vector3 v) { return Global.IsZero(v); }
		/// <summary>
		/// Multiply forwards to Global, while VectorMultiply below forwards to
		/// AdvancedMonoBehavior. They are separate statics, so changing one does not change the
		/// callers of the other.
		/// </summary>
		internal static Vector3 Multiply(this Vector3 v1, Vector3 v2) { return Global.Multiply(v1, v2); }
		/// <summary>
		/// The receiver is the font size, so callers write size.Sized(style), with the style as the
		/// second argument.
		/// </summary>
		internal static GUIStyle Sized(this int fontSize, GUIStyle i) { return Global.Sized(fontSize, i); }
		internal static string FormatForScore(this int value) { return Global.FormatForScore(value); }
		internal static void SortByDistance(this RaycastHit[] a, Vector3 position) { Global.SortByDistance(a, position); }
		internal static List<GameObject> GetGameObjects<T>(this List<T> source) where T : Component { return Global.GetGameObjects<T>(source); }
		internal static string AddTooltip(this object owner, string additionalString, Global.DOnGUIForToolTip ongui) { return Global.AddTooltip(owner, additionalString, ongui); }
		internal static Vector3 VectorMultiply(this Vector3 v1, Vector3 v2) { return AdvancedMonoBehavior.VectorMultiply(v1, v2); }
		/// <summary>
		/// The one form that forwards to Game.
		/// </summary>
		internal static void FadeOutAlpha(this GameObject o, bool includeBranch, float time) { Game.FadeOutAlpha(o, includeBranch, time); }

		// Turns off the renderers of the object and of everything under it.
		internal static void DisableRendering(this GameObject o) { Global.OnBranch<Renderer>(o, delegate(Renderer r) { r.enabled = false; }); }
	}
}
