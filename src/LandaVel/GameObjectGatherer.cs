using System;
using System.Collections.Generic;
using UnityEngine;

namespace LandaVel
{
	/// <summary>
	/// Collects either the children of a source object or every scene object, passing each one
	/// through IsValidDelegate. The result is cached until the source changes or Gather is called
	/// again.
	/// </summary>
	[System.Serializable]
	public class GameObjectGatherer
	{
		public enum EGatherMethod                                                       
		{
			None = -1,        // don't gather gameobjects
		    Children = 0,     // gather children.  uses SourceGameObject
		    Scene = 1,        // gather all gamobjects in the scene.  uses IsValidDelegate to determine which gameobjects are added to the list.
		};
		
		public EGatherMethod GatherMethod; // defines how to gather gameobjects
		
		[SerializeField]
	   	private GameObject _SourceGameObject; // this game object is used when gathering children
		public bool IncludeSelf = true;       // if true then the owner gameObject will show upi in the list.
		
	    private List<GameObject> _GatheredGameObjects;
		
		// the only access controlled by property is the GatheredGameObjects.
		public GameObject SourceGameObject
		{
			get
			{
				return _SourceGameObject;
			}
			set
			{
				// Only a real change of source clears the cache. Setting the same object again
				// keeps the existing list.
				if (_SourceGameObject != value) {
					_SourceGameObject = value;
					_GatheredGameObjects = null; // đestroy all memory of previous gathering.
				}
			}
		}
		
	    internal delegate bool IsValidMethod(GameObject gameObject);
		internal IsValidMethod IsValidDelegate;// the owner class can specify how to determine which objects should be gathered when gathering from a scene.
		
		internal List<GameObject> GatheredGameObjects
		{
		    get
		    {
		        if (_GatheredGameObjects == null)
		        {
		            Gather();
		        }
		        return _GatheredGameObjects;
		    }
		}
		internal void Gather(GameObject sourceObject)
		{
			// Reassigning the same source leaves the cache alone, and the new list below replaces
			// it anyway.
			SourceGameObject = sourceObject;
			_GatheredGameObjects = new List<GameObject>();
			switch (GatherMethod) {
			case EGatherMethod.Children:
				if (sourceObject) {
					List<GameObject> children = new List<GameObject>();
					AdvancedMonoBehavior.AppendChildren(sourceObject.transform, ref children, true);
				    foreach (GameObject go in children) {
				        if (IsValid(go)) {
				            _GatheredGameObjects.Add(go);
				        }
				    }
				} else {
					Debug.LogWarning ("No SourceObject defined when trying to gather children.  Operation failed");
				}
				break;
			case EGatherMethod.Scene:
		        // Scene gathering ignores the source for its search. The source is only used
		        // below, when IncludeSelf is set.
		        UnityEngine.Object[] objects = GameObject.FindSceneObjectsOfType(typeof(GameObject));	
				foreach (UnityEngine.Object o in objects) {
			        if (IsValid((GameObject)o)) {
			            _GatheredGameObjects.Add((GameObject)o);
			        }
			    }
				break;
			}
			
		    // The source is added last and without the validity test, so it is included even if
		    // IsValidDelegate would reject it; a scene search that already took it is not doubled.
		    if (IncludeSelf && sourceObject && !_GatheredGameObjects.Contains(sourceObject)) {
		        _GatheredGameObjects.Add(sourceObject);
		    }
		}
		
		internal void Gather()
		{
			Gather(SourceGameObject);
		}
	    private bool IsValid(GameObject go)
	    {
	        // Null entries are dropped before the delegate sees them. With no delegate, every
	        // object passes.
	        if (go ==null) {
				return false;
			}
			if (IsValidDelegate != null) {
	        	return IsValidDelegate(go);
			}
			return true;
	    }
	}
}
