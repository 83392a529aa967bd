/*
 * A base MonoBehaviour that bundles helpers for the classes deriving from it. It instantiates
 * prefabs under a parent, searches the hierarchy or the whole scene for objects and components by
 * name, and lists a transform's descendants. It also slides values toward targets, plays camera
 * animations and one-shot sounds, and moves transforms over time with coroutines. Most helpers
 * come in pairs: a static form takes an explicit GameObject, Transform or Component, and an
 * instance form passes this object's own. Two static fields hold state shared by every instance: a
 * counter that gives camera animation states rising layers, and a holder that gates one-shot
 * audio.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace LandaVel {
		public class AdvancedMonoBehavior : MonoBehaviour
		{
			/// <summary>
			/// These fields back the transform, animation and audio properties below. Each is
			/// fetched from the GameObject on first read, and fetched again whenever it reads as
			/// null or destroyed.
			/// </summary>
			internal Transform _transform;
			internal Animation _animation;
			internal AudioSource _audio;
			/// <summary>
			/// Shared by every instance; each camera animation state gets layer 2 plus this value,
			/// which then rises and wraps.
			/// </summary>
			private static int _layer = 2;
			/// <summary>
			/// Shared by every instance; PlayOneShotAudioClip and PlayOneShotAudioAmbient compare
			/// the calling object with the value held here and then store themselves into it, so a
			/// repeat request from the object already held is dropped.
			/// </summary>
			private static AutoFrameResetValue<GameObject> _StupidAudioHackPlayOneShotAudioClipObject = new AutoFrameResetValue<GameObject>(null);
			// this function is for all derived classes.  if you return something other than null here then you can search for and use this component.
			public virtual string ComponentName
			{
				get
				{
					return null;
				}
			}

		public override string ToString()
		{
			// Unity's bool conversion is false once the object is destroyed, so a destroyed
			// instance returns a fixed text instead of reading name.
			if (this) {
				return "<" + GetType() + " named " + name + ">";	
			}
			return "Destroyed MonoBehaviour";
		}
			/// <summary>
			/// The instance overloads use this behaviour's GameObject as the parent of the new
			/// copy.
			/// </summary>
			public GameObject InstantiateAsChild(MonoBehaviour objectToInstantiate)
			{
				return InstantiateAsChild(gameObject, objectToInstantiate.gameObject);
			}
 
			public GameObject InstantiateAsChild(GameObject objectToInstantiate)
			{
                return InstantiateAsChild(gameObject, objectToInstantiate);
			}
			
		/// <summary>
		/// Each non-null entry is swapped in place for a copy parented under this object. Null or
		/// destroyed entries stay as they are, so the array keeps its length and order.
		/// </summary>
		public void ReplaceWithInstancesAsChildren( ref GameObject[] objects)
		{
			for (int i = 0; i < objects.Length; i++) {
				if (objects[i]) {
					objects[i] = InstantiateAsChild(objects[i]);
				}
			}
		}
		/// <summary>
		/// Works as above for a component list: the copy's GameObject is searched for a T, and that
		/// component replaces the prefab's entry.
		/// </summary>
		public void ReplaceWithInstancesAsChildren<T>(List<T> objects) where T : Component
		{
			for (int i = 0; i < objects.Count; i++) {
				if (objects[i]) {
					objects[i] = InstantiateAsChild(objects[i].gameObject).GetComponent<T>();
				}
			}
		}
		/// <summary>
		/// Copies are left at the scene root with no parent, unlike the AsChild forms.
		/// </summary>
		public void ReplaceWithInstances<T>(List<T> objects) where T : Component
		{
			for (int i = 0; i < objects.Count; i++) {
				if (objects[i]) {
					objects[i] =  ((GameObject)GameObject.Instantiate(objects[i].gameObject)).GetComponent<T>();
				}
			}
		}
		
	    /// <summary>
	    /// A null source logs a message and returns null; a null parent only warns, and the copy is
	    /// then left unparented. The prefab's world position, rotation and lossy scale are written
	    /// as the copy's local values. So a prefab at world (0,1,0) lands at (0,1,0) in the
	    /// parent's space.
	    /// </summary>
	    public static GameObject InstantiateAsChild(GameObject parent, GameObject objectToInstantiate)
	    {
		    if ((objectToInstantiate) == null) {
		    	Debug.Log("InstantiateAsChild could not instantiate null");
		    	return null;
		    }
		    if (parent == null) {
				Debug.LogWarning("parent is null");
			}
		    GameObject theInstance = (GameObject)GameObject.Instantiate(objectToInstantiate);
		    if (parent) {
		    	theInstance.transform.parent = parent.transform;
		    }
		    theInstance.transform.localPosition = objectToInstantiate.transform.position;
		    theInstance.transform.localRotation = objectToInstantiate.transform.rotation;
		    theInstance.transform.localScale = objectToInstantiate.transform.lossyScale;
		    return theInstance;
	    }

		/// <summary>
		/// Copies every entry under one parent; the new instances are not returned.
		/// </summary>
		public static void InstantiateAsChild(GameObject parent, GameObject[] objectsToInstantiate)
		{
			foreach (GameObject go in objectsToInstantiate) {
		        InstantiateAsChild(parent, go);
			}	
		}
		public void Activate(GameObject o)
		{ if (o != null) { o.active = true; }
		}
		/// <summary>
		/// Moves value toward targetValue by at most distanceToSlide without passing it. For target
		/// 5 and distance 1, value 2 gives 3, value 4.5 gives 5 (clamped at the target) and value 7
		/// gives 6. A negative distance leaves the value unchanged, since the clamp range starts at
		/// the value itself.
		/// </summary>
		internal static float SlideTowards(float value, float targetValue, float distanceToSlide)
		{
			if (value < targetValue) {
				value = Mathf.Clamp(value + distanceToSlide, value, targetValue);
			} else {
				value = Mathf.Clamp(value - distanceToSlide, targetValue, value);
			}
			return value;
		}
		/// <summary>
		/// Each axis slides independently by its own distance, so the axes can arrive at different
		/// times.
		/// </summary>
		internal static Vector3 SlideTowards(Vector3 value, Vector3 targetValue, Vector3 distanceToSlide)
		{
			value.x = SlideTowards(value.x, targetValue.x, distanceToSlide.x);
			value.y = SlideTowards(value.y, targetValue.y, distanceToSlide.y);
			value.z = SlideTowards(value.z, targetValue.z, distanceToSlide.z);
			return value;
		}
		/// <summary>
		/// One distance is applied per axis, not as a step along the straight line to the target.
		/// </summary>
		internal static Vector3 SlideTowards(Vector3 value, Vector3 targetValue, float distanceToSlide)
		{
			value.x = SlideTowards(value.x, targetValue.x, distanceToSlide);
			value.y = SlideTowards(value.y, targetValue.y, distanceToSlide);
			value.z = SlideTowards(value.z, targetValue.z, distanceToSlide);
			return value;
		}
		/// <summary>
		/// Moved to global with static implientation
		/// </summary>
		[Obsolete("Moved to global with static implientation")]
		public void SetParticleEmmision(bool on)
		{
		    Global.SetParticleEmmision(gameObject, on);
		}
		/// <summary>
		/// Skips null or already destroyed objects; Destroy itself takes effect at the end of the
		/// current frame.
		/// </summary>
		internal static void DestroyIfPresent(UnityEngine.Object o)
		{
			if (o) {
				Destroy(o);
			}
		}
		/// <summary>
		/// Moved to global with static implientation
		/// </summary>
		[Obsolete("Moved to global with static implientation")]
		public void DisableEffectsAndDestroyInSeconds(float time)
		{
			Global.SetParticleEmmision(gameObject, false);
			Destroy(gameObject, time);
		}
		
		/// <summary>
		/// Searches this object's descendants first, and only when nothing matches falls back to
		/// the scene-wide GameObject.Find, which returns active objects only.
		/// </summary>
		internal GameObject Find(string name)
	    {
		
		GameObject a = Find(gameObject, name);
		if (a) {
			return a;
		}
		
		return GameObject.Find(name);
	     
	    }
		internal T FindInBranchWithPrefix<T>(string name) where T : Component 
		{
		    return FindInBranchWithPrefix<T>(gameObject, name);
		}
		
		/// <summary>
		/// Every component whose name starts with the prefix overwrites result, so the one kept is
		/// the last match the branch walk visits, not the first.
		/// </summary>
		internal static T FindInBranchWithPrefix<T>(GameObject o, string name) where T : Component 
		{
			T result = null;
			Global.OnBranch<T>(o, delegate(T v) {
				if (v.name.StartsWith(name)) { result = v; }
	
			});
			return result;
		}
		/// <summary>
		/// Matches the full name through Global.IsEqual instead of a prefix; again the last match
		/// visited is returned.
		/// </summary>
		internal static T FindInBranch<T>(GameObject o, string name) where T : Component 
		{
			T result = null;
			Global.OnBranch<T>(o, delegate(T v) {
				if (Global.IsEqual(v.name, name)) { result = v; }
			});
			return result;
		}
		internal T FindInBranch<T>(string name)  where T : Component 
		{
		    return FindInBranch<T>(gameObject, name);
		}
		/// <summary>
		/// Runs the same lookup as Find, but logs an error when nothing is found; the null is still
		/// returned.
		/// </summary>
		internal GameObject AssureFind(string name)
	    {
		GameObject a = Find (name);
		if (!a) {	
			Debug.LogError( "Could not find " + name + " when searching " + name);
		}
		return a;
	    }
		
		/// <summary>
		/// Transform.Find checks the direct children first. Failing that, each child's subtree is
		/// searched in order, so the first hit in a depth-first walk wins. The object o itself is
		/// never matched.
		/// </summary>
		internal static GameObject Find(GameObject o, string name)
	    {
	    	Transform t = o.transform.Find(name);
			if (t) {
				return t.gameObject;
			}
			for (int i = 0; i < o.transform.childCount; i++) {
				GameObject found = Find(o.transform.GetChild(i).gameObject, name);
				if (found) {
					return found;
				}
			}
			return null;
	    }
		
		public List<GameObject> Branch {
			get {
				return ListChildrenAndSelf(true);
			}
		}
		/// <summary>
		/// Self is appended after all the children, so it is the last element.
		/// </summary>
		public List<GameObject> ListChildrenAndSelf(bool recursive)
		{
			List<GameObject> list = ListChildren(recursive);
			list.Add(gameObject);
			return list;
		}
		public List<GameObject> ListChildren(bool recursive)
		{
			List<GameObject> list = new List<GameObject>();
			AppendChildren(ref list, recursive);
			return list;
		}
		public static List<GameObject> ListChildren(GameObject go, bool recursive)
		{
			List<GameObject> list = new List<GameObject>();
			AppendChildren(go.transform, ref list, recursive);
			return list;			
		}
		/// <summary>
		/// Appends in pre-order: each child is added, then, when recursive, its whole subtree
		/// before the next sibling. For a root with children A (holding A1) and B, the list becomes
		/// A, A1, B.
		/// </summary>
		public static void AppendChildren(Transform source, ref List<GameObject> list, bool recursive)
		{
			for (int i = 0; i < source.childCount; i++) {
				list.Add (source.GetChild(i).gameObject);
				if (recursive) {
					AppendChildren(source.GetChild(i), ref list, recursive);
				}
			}
		}
		public void AppendChildren(ref List<GameObject>list, bool recursive)
		{
			AppendChildren(transform, ref list, recursive);
		}
		
		/// <summary>
		/// Multiplies the RGB channels by m's in place; alpha keeps its value.
		/// </summary>
		internal static void Colorize(ref Color c, Color m)
		{
			c.r *= m.r;
			c.g *= m.g;
			c.b *= m.b;
		}
	
		/// <summary>
		/// Tints all five colour animation entries of a legacy particle animator; the array is
		/// read, tinted and assigned back to the animator.
		/// </summary>
		internal static void Colorize(ParticleAnimator r, Color c)
		{
			if (r) {
				Color[] clrAnim = r.colorAnimation;
				for (int i = 0; i < 5; i++)
				{
					Colorize(ref (clrAnim[i]), c);
				}
				r.colorAnimation = clrAnim;
			}
		}

		/// <summary>
		/// Averages the world positions of non-null entries only, and nulls do not count toward the
		/// divisor. An array with no valid entry yields the zero vector. Entries at (0,0,0) and
		/// (2,0,0) plus one null give (1,0,0).
		/// </summary>
		internal static Vector3 AveragePosition(AdvancedMonoBehavior[] objects)
		{
	    	Vector3 sum = new Vector3();
	     int iCount = 0;
	    	foreach (AdvancedMonoBehavior portal in objects) {
				if (portal != null)  {
					sum += portal.transform.position;
					iCount++;
				}
			}
			if (iCount == 0) {
				return sum;
			}
	    	return sum / iCount;
		}
		
		/// <summary>
		/// Each call puts the state on a fresh layer from the shared counter before playing it on
		/// the main camera. The counter starts at 2, so the first state gets layer 4 and the next
		/// 5. Once the counter passes 1000 it returns to 0, keeping layers between 2 and 1002.
		/// </summary>
		internal void CameraPlayAnmiationState(AnimationState s)
		{
			if (s) {
				s.layer = 2 + _layer;
				Camera.main.animation.Play(s.name);
				_layer++;
				if (_layer > 1000) {
					_layer = 0;
				} 
			}
		}
		/// <summary>
		/// Adds the clip to the main camera's animation under the clip's name, then plays that
		/// state through the layering step above.
		/// </summary>
		public void CameraPlayAnmiation(AnimationClip clip)
		{
			if (clip) {
				Camera.main.animation.AddClip(clip, clip.name);
				AnimationState s = Camera.main.animation[clip.name];
				CameraPlayAnmiationState(s);
			}
		}
		
		/// <summary>
		/// Works as above, but sets the state to additive blending so it layers on top of what the
		/// camera already plays.
		/// </summary>
		public void CameraPlayAnmiationAdditive(AnimationClip clip)
		{
			if (clip) {
				Camera.main.animation.AddClip(clip, clip.name);
				AnimationState s = Camera.main.animation[clip.name];
				s.blendMode = AnimationBlendMode.Additive;
				CameraPlayAnmiationState(s);
			}
		}
		/// <summary>
		/// Looks up a state already on the camera by name; when none exists, nothing happens.
		/// </summary>
		public void CameraPlayAnmiationName(string name, AnimationBlendMode blend)
		{
			AnimationState s = Camera.main.animation[name];
			if (s) { s.blendMode = blend; }
			if (s) { CameraPlayAnmiationState(s); }
		}
		
		public void CameraShakeMedium(float maxValue)
		{
		}
		
		internal static void ReplaceWithInstances<T>(ref T[] array) where T : MonoBehaviour
		{
			for (int i = 0; i < array.Length; i++) {
				if (array[i] != null) {
					// Takes the copy's T, the counterpart of the prefab's entry.
					MonoBehaviour m = (MonoBehaviour)((GameObject)GameObject.Instantiate(array[i].gameObject)).GetComponent(typeof(T));
					array[i] = m as T;
				}
			}
		}
		
		/// <summary>
		/// Copies are made first with no parent; those that resolved to a T are then moved under
		/// parent.
		/// </summary>
		internal static void ReplaceWithInstances<T>(ref T[] array, GameObject parent) where T : MonoBehaviour
		{
			ReplaceWithInstances<T>(ref array);
			if (parent) {
				// Null entries stay null and are skipped.
				foreach (T m in array) {
					if (m) { m.transform.parent = parent.transform; }
				}
			}
		}
		
		/// <summary>
		/// Uses this object's AudioSource when it has one; otherwise PlayClipAtPoint spawns a
		/// temporary source at this object's position.
		/// </summary>
		public void PlayOneShotAudioClip(AudioClip clip)
		{
		    if (gameObject == _StupidAudioHackPlayOneShotAudioClipObject) { return; }
			_StupidAudioHackPlayOneShotAudioClipObject.Value = gameObject;
			if (audio) {
				audio.PlayOneShot(clip);			
			}
			else { AudioSource.PlayClipAtPoint(clip, transform.position); }
		}
		/// <summary>
		/// The clip is always played once through the camera-attached temporary source. A second
		/// copy at this object's position follows unless the shared holder already has this object.
		/// </summary>
		public void PlayOneShotAudioAmbient(AudioClip clip)
		{
			PlayOneShot(clip,1,1);    
		   if (gameObject == _StupidAudioHackPlayOneShotAudioClipObject) { return; }
				_StupidAudioHackPlayOneShotAudioClipObject.Value = gameObject;
				AudioSource.PlayClipAtPoint(clip, transform.position);
		}
		/// <summary>
		/// A null clip does nothing. The temporary source is parented to the main camera so it
		/// follows it. It is destroyed after clip.length * pitch * 2 + 10 seconds, so a 3 second
		/// clip at pitch 1 lives 16 seconds.
		/// </summary>
		internal static void PlayOneShot(AudioClip clip, float volume, float pitch)
		{
		    if (!clip) { return; }
		    GameObject g = new GameObject("TempAudioObject");
		    g.AddComponent<AudioSource>();
		    g.audio.pitch = pitch;
		    g.audio.volume = volume;
		    g.audio.clip = clip;
		    g.audio.rolloffMode = AudioRolloffMode.Linear;
		    g.audio.maxDistance = 1000;
		    g.transform.parent = Camera.main.transform;
		    g.audio.Play();
		    Destroy(g, (clip.length * pitch * 2) + 10.0f);
		}
		
	/// <summary>
	/// The angle is in radians and is converted to degrees for AngleAxis; rotating (1,0,0) by half
	/// pi about the Y axis gives (0,0,-1).
	/// </summary>
	[Obsolete("Moving to Global")]	
	internal static Vector3 VectorRotate(Vector3 vector, Vector3 axis, float angle)
	{
	    Quaternion q = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);
	    vector = q * vector;
		
		return vector;
	}
	
	[Obsolete("Moving to Global")]
	internal static Vector3 VectorRotateX(Vector3 vector, float angle)
	{
		return VectorRotate(vector, new Vector3(1, 0, 0), angle);
	}
	
	[Obsolete("Moving to Global")]
	internal static Vector3 VectorRotateY(Vector3 vector, float angle)
	{
		return VectorRotate(vector, new Vector3(0, 1, 0), angle);
	}
	
	[Obsolete("Moving to Global")]
	internal static Vector3 VectorRotateZ(Vector3 vector, float angle)
	{
		return VectorRotate(vector, new Vector3(0, 0, 1), angle);
	}
	
	[Obsolete("Moving to Global")]
	internal static Vector3 VectorMultiply(Vector3 v1, Vector3 v2)
	{
		return new Vector3(v1.x * v2.x, 
						   v1.y * v2.y,
						   v1.z * v2.z);
	}
	
	[Obsolete("Moving to Global")]
	internal static Vector3 VectorDivide(Vector3 v1, Vector3 v2)
	{
		return new Vector3(v1.x / v2.x, 
						   v1.y / v2.y,
						   v1.z / v2.z);
	}
	
	[Obsolete("Moving to Global")]
	internal static float VectorDistance(Vector3 v1, Vector3 v2)
	{
		return (v2 - v1).magnitude;
	}
	
	// Advanced global search
	internal static T GetByName<T>(string name) where T : MonoBehaviour
	{
		// The search starts from an empty local reference, so the lookup always runs and its
		// result is not cached.
		T t = null;
		GetGlobalByName<T>(ref t, name);
		return t;
	}
	    /// <summary>
	    /// When the reference is already set, it is returned without searching. Otherwise up to
	    /// three passes run over the GameObjects carrying a T: exact name, then prefix, then
	    /// substring. A stronger match anywhere therefore beats a weaker one; with MainDoor and
	    /// Door2 and the name Door, the prefix pass returns Door2. A hit is stored into the
	    /// reference, while a miss returns null and leaves the reference empty.
	    /// </summary>
	    internal static T GetGlobalByName<T>(ref T objectReference, string name) where T : MonoBehaviour
	    {
		if (objectReference != null) { return objectReference; }
		UnityEngine.Object[] gameObjects = FindObjectsOfType(typeof(GameObject));
		for (int iteration = 2; iteration >= 0; iteration--)
		{
			foreach (GameObject go in gameObjects) {
				T component = Get<T>(go);
				if (component != null) {
					if (iteration == 2) {
	 					if (component.name == name) {
							objectReference = component;
							return objectReference;
						}
					} else if (iteration == 1) {
						if (component.name.StartsWith(name)) {
							objectReference = component;
							return objectReference;
						}			
					} else if (iteration == 0) {
						if (component.name.Contains(name)) {
							objectReference = component;
							return objectReference;
						}			
					}
				}
			}
		}
	return null;
	    }
	/// <summary>
	/// Instance shorthand for the global name search, with no caching.
	/// </summary>
	internal T Get<T>(string name) where T : MonoBehaviour
	{
		T t = null;
		GetGlobalByName<T>(ref t, name);
		return t;
	}
	
	internal static GameObject GO(Component c) {
		if (c) {
			return c.gameObject;
		}
		return null;
	}
	
	/// <summary>
	/// Fills the reference from o only while it is still null, so later calls reuse the first
	/// result.
	/// </summary>
	internal static T GetGlobal<T>(ref T objectReference, GameObject o) where T : Component 
	    {
		if (objectReference != null) { return objectReference; }
		
		objectReference = Get<T>(o);
		return objectReference;
	    }
	
	/// <summary>
	/// Searches the scene for one object of type T; the result is null when nothing is found.
	/// </summary>
	public static T GetGlobal<T>() where T : Component 
	{
		T val = (T) FindObjectOfType(typeof(T));
		if (val) { return val; }
		return default(T);
	}

	/// <summary>
	/// A null GameObject gives null; otherwise the result is the first T on o itself, not on its
	/// children or parents, or null.
	/// </summary>
	public static T Get<T> (GameObject o) where T : Component 
	    {
		if (o == null) { return null; }
		Component c = o.GetComponent<T>();
		if (c) {
			return (T) c;
		}
		return (T)c;
	    }
	
	/// <summary>
	/// Walks from o up through each parent to the root and returns the nearest T, checking o itself
	/// first.
	/// </summary>
	internal static T GetFromParents<T>(GameObject o) where T : Component 
	    {
		for (Transform t = o.transform; t ; t = t.parent) {
			if (t.gameObject.GetComponent<T>()) { return t.gameObject.GetComponent<T>(); }	
		}
		return null;
	    }
	
	internal T GetFromParents<T>() where T : Component
	{
		return GetFromParents<T>(gameObject);
	}
	
	internal T Get<T>() where T : Component
	{
		return Get<T>(this);
	}
	
	internal static T Get<T> (Component o) where T : Component 
	    {
		if (o) {
			return Get<T>(o.gameObject);
		}
		return null;
	    }
	
	/// <summary>
	/// Picks the first T on o whose ComponentName equals the argument. Components that keep the
	/// base ComponentName report null, so they match only a null argument.
	/// </summary>
	internal static T GetByComponentName<T>(GameObject o, string ComponentName) where T : AdvancedMonoBehavior
	    {
		if (o == null) { return null; }
		T[] components = o.GetComponents<T>();
		foreach (T component in components) {
			if (component.ComponentName == ComponentName) { return component; }
		}
		return null;
	    }
	

	internal static T Get<T> (Transform o) where T : Component 
	    {
		if (o == null || o.gameObject == null) { return null; }
		return o.GetComponent<T>();
	    }
	
	/// <summary>
	/// Climbs parents until one has none and returns that root; an object with no parent returns
	/// itself.
	/// </summary>
	internal GameObject TopParent() 
	    {
		Transform t = transform;
		while (t.parent) { 
			t = t.parent;
		}
		return t.gameObject;
	    }
	
	/// <summary>
	/// Looks up by exact GameObject name only, with no prefix or substring passes. A miss logs a
	/// warning and leaves the reference null, so the next call searches again.
	/// </summary>
	internal static GameObject Get(ref GameObject reference, string name) 
	    {
		if (reference != null) { return reference; }
		UnityEngine.Object[] gameObjects = FindObjectsOfType(typeof(GameObject));
		foreach (GameObject go in gameObjects) {
			if (go && go.name == name) {
				reference = go;
				return reference;	
			}
		}
		
		Debug.LogWarning("Could not find " + name);
		return null;
	    }
	
	
	/// <summary>
	/// These three properties stand in for the MonoBehaviour shortcuts and cache each lookup in the
	/// fields above.
	/// </summary>
	public Transform transform
	{
		get
		{
			if (!_transform) {
				_transform = gameObject.transform;
			}
			return _transform;
		}
	}
	public Animation animation
	{
		get
		{
			if (!_animation) {
				_animation = gameObject.animation;
			}
			return _animation;
		}
	}
	
	public AudioSource audio
	{
		get
		{
			if (!_audio) {
				_audio = gameObject.audio;
			}
			return _audio;
		}
	}
	/// <summary>
	/// Starts every state on the animation, rewinds it to the beginning and enables it; a null or
	/// destroyed animation does nothing.
	/// </summary>
	public static void PlayAll(Animation animation)
	{
		if (!animation) { return; }
		foreach (AnimationState state in animation) {
			animation.Play(state.name);	
			state.normalizedTime = 0;
			state.enabled = true;
		}	
	}
	
	/// <summary>
	/// With ParentToDestination set, the mover first becomes a child of destination. Position and
	/// Euler rotation are then interpolated linearly in local space, with time normalized to the
	/// 0..1 range. For timeInSeconds 2 at 60 frames a second, each frame adds about 0.0083, so the
	/// move spans about 120 frames.
	/// </summary>
	internal static IEnumerator MoveOverTimeLocalCoroutine(Transform transformToMove, Transform destination, float timeInSeconds, EMoveOverTimeFlags flags) 
	{
		if ((flags & EMoveOverTimeFlags.ParentToDestination) != 0) {
			transformToMove.parent = destination;
		}
		Vector3 startPos = transformToMove.localPosition;
		// The destination is taken into the parent's space after any reparenting, the space
		// localPosition is in.
		Vector3 endPos =  transformToMove.parent ? transformToMove.parent.InverseTransformPoint(destination.position) : destination.position;
		Vector3 diff = endPos - startPos;
      
		// Both rotations are taken relative to the parent, as localRotation is written.
		Vector3 startRotation = transformToMove.localRotation.eulerAngles;
		Vector3 endRotation = transformToMove.parent ? (Quaternion.Inverse(transformToMove.parent.rotation) * destination.rotation).eulerAngles : destination.eulerAngles;
		Vector3 diffRot = endRotation - startRotation;
		float time = 0.0f;
		// A timeInSeconds of zero makes this infinite, so the start is written once and the loop
		// ends after the first frame.
		float timeMultiplier = 1.0f / timeInSeconds;
		while (time < 1.0f) {
			transformToMove.localPosition = startPos + (diff * time);
			if ((flags & EMoveOverTimeFlags.Rotate) != 0) {
				Quaternion q =  new Quaternion();
				q.eulerAngles = startRotation + (diffRot * time);
				transformToMove.localRotation = q;
			}
			// Hands control back to Unity for one frame, after which Time.deltaTime advances the
			// normalized time.
			yield return 1;
			time += Time.deltaTime * timeMultiplier;
		}
	}
	
	/// <summary>
	/// RemainLocal hands the whole move to the local coroutine and forwards each of its yields;
	/// ParentToDestination is read only there. Otherwise the move runs in world space.
	/// </summary>
	internal static IEnumerator MoveOverTimeCoroutine(Transform transformToMove, Transform destination, float timeInSeconds, EMoveOverTimeFlags flags) 
	{
		if ((flags & EMoveOverTimeFlags.RemainLocal) != 0) {
			IEnumerator local = MoveOverTimeLocalCoroutine(transformToMove,  destination,  timeInSeconds, flags);
			while (local.MoveNext()) {
				yield return local.Current;
			}
		}
		else {
			
			Vector3 startPos = transformToMove.position;
			Vector3 endPos = destination.position;
			Vector3 diff = endPos - startPos;
	  
			Vector3 startRotation = transformToMove.rotation.eulerAngles;
			Vector3 endRotation = destination.eulerAngles;
			Vector3 diffRot = endRotation - startRotation;
			// The start values were captured in world space before this detach, so the mover does
			// not shift; from here on it has no parent.
			transformToMove.parent = null;
			float time = 0.0f;
			float timeMultiplier = 1.0f / timeInSeconds;
			while (time < 1.0f) {
				transformToMove.position = startPos + (diff * time);
				if ((flags & EMoveOverTimeFlags.Rotate) != 0) {
					Quaternion q =  new Quaternion();
					q.eulerAngles = startRotation + (diffRot * time);
					transformToMove.rotation = q;
					
				}
				yield return 1;
				time += Time.deltaTime * timeMultiplier;
			}
		}
	}
	/// <summary>
	/// These are bit flags, so several can be combined with |.
	/// </summary>
	[Flags]
	public enum EMoveOverTimeFlags
	{
		Rotate = 1,
		RemainLocal = 1 << 1,
		ParentToDestination = 1 << 2
	};
	/// <summary>
	/// The static forms run on Global.InternalMonoBehavior rather than on the caller. The instance
	/// forms below run on this behaviour and stop when it is disabled or destroyed.
	/// </summary>
	internal static void MoveOverTime(Transform transformToMove, Transform destination, float timeInSeconds, EMoveOverTimeFlags flags)
	{
		Global.InternalMonoBehavior.StartCoroutine(MoveOverTimeCoroutine(transformToMove, destination, timeInSeconds, flags));
	}
	
	/// <summary>
	/// Defaults to world space, rotating as well as moving.
	/// </summary>
	internal static void MoveOverTime(Transform transformToMove, Transform destination, float timeInSeconds)
	{
		Global.InternalMonoBehavior.StartCoroutine(MoveOverTimeCoroutine(transformToMove, destination, timeInSeconds, EMoveOverTimeFlags.Rotate));
	}
	
	internal void MoveOverTime(Transform destination, float timeInSeconds, EMoveOverTimeFlags flags)
	{
		StartCoroutine(MoveOverTimeCoroutine(transform, destination, timeInSeconds, flags));
	}
	
	internal void MoveOverTime(Transform destination, float timeInSeconds)
	{
		StartCoroutine(MoveOverTimeCoroutine(transform, destination, timeInSeconds, EMoveOverTimeFlags.Rotate));
	}
	internal static bool DebuggingActive
	{
		get
		{
			return Global.DebuggingActive;
		}
	}
}
}
