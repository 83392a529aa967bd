/*
 * Gives runtime code editor-only abilities through static delegate hooks that editor code may
 * install. Each wrapper calls its hook when it is set and otherwise falls back to a harmless
 * default: it returns the value passed in, returns an empty list, or does nothing. Changed is the
 * one fallback that logs a warning. ChangedAutoUndo asks for an undo record only when the object
 * differs from the previous call's object.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
namespace LandaVel
{
    public class Edit
    {
        public delegate List<UnityEngine.Object> GetObjectsListDelegate();
        public delegate UnityEngine.Object ObjectFieldDelegate(UnityEngine.Object currentObject, Type objectType, string label);
        public delegate Enum ENumPopupDelegate(Enum selected, string label);
        public delegate void EnsureDelegateFunc(EditorResources resources, GameObject o);
        public delegate void ChangedDelegateFunc(UnityEngine.Object[] c, bool undo);
        
        /// <summary>
        /// These hooks stay null until outside code assigns them, and every wrapper below checks
        /// for null before calling.
        /// </summary>
        public static GetObjectsListDelegate _GetSelectedObjectsListDelegate = null;
        public static ObjectFieldDelegate _ObjectFieldDelegate = null;
        public static ENumPopupDelegate _ENumPopupDelegate = null;
        public static EnsureDelegateFunc _EnsureDelegate = null;
        public static ChangedDelegateFunc _ChangedDelegate = null;
        static UnityEngine.Object LastAutoUndoObject;
        public delegate void UnwrapUV2Delegate(Mesh mesh);
        public static UnwrapUV2Delegate _UnwrapUV2 = null;
        public SerializedDictionaryNamedColor NamedColors;
        /// <summary>
        /// AddAutoReferencePrefab keeps this list free of duplicates.
        /// </summary>
        public static List<Type> AutoReferencePrefabTypes = new List<Type>();
        public static void AddAutoReferencePrefab(Type type)
        {
            if (!AutoReferencePrefabTypes.Contains(type))
                AutoReferencePrefabTypes.Add(type);
        }

        /// <summary>
        /// Without a hook, each read returns a new empty list, never null.
        /// </summary>
        public static List<UnityEngine.Object> Selected
        {
            get
            {
                if (_GetSelectedObjectsListDelegate != null)
                    return _GetSelectedObjectsListDelegate();
                return new List<UnityEngine.Object>();
            }
        }

        /// <summary>
        /// With no hook installed, the value comes back unchanged, so callers keep whatever they
        /// passed in.
        /// </summary>
        public static T ObjectField<T>(T o, string label = "") where T : UnityEngine.Object
        {
            if (_ObjectFieldDelegate == null)
                return o;
            return (T)_ObjectFieldDelegate(o, typeof(T), label);
        }

        public static Enum ENumPopup(Enum selected, string label)
        {
            if (_ENumPopupDelegate == null)
                return selected;
            return _ENumPopupDelegate(selected, label);
        }

        public static void Ensure(EditorResources resources, GameObject o)
        {
            if (_EnsureDelegate != null)
                _EnsureDelegate(resources, o);
        }

        /// <summary>
        /// Undo is requested only when c differs from the object of the previous call: calls with
        /// A, A, B pass undo = true, false, true. The tracker is updated even for a null c,
        /// although nothing is reported then.
        /// </summary>
        public static void ChangedAutoUndo(UnityEngine.Object c)
        {
            bool undo = false;

            if (LastAutoUndoObject != c)
            {
                LastAutoUndoObject = c;
                undo = true;
            }

            if (c)
                Changed(c, undo);

        }


        public static void Changed(UnityEngine.Object c, bool undo)
        {
            Changed(new UnityEngine.Object[] { c }, undo);
        }

        /// <summary>
        /// With no hook, nothing is recorded and only a warning is logged.
        /// </summary>
        public static void Changed(UnityEngine.Object[] c, bool undo)
        {
            if (_ChangedDelegate != null)
                _ChangedDelegate(c, undo);
            else
                Debug.LogWarning("Changed delegate not available");
        }

        public static void UnwrapUV2(Mesh mesh)
        {
            if (_UnwrapUV2 != null)
                _UnwrapUV2(mesh);
        }

        public delegate void EventDelegate(string name, object target);
        public static List<EventDelegate> EditorEventDelegates = new List<EventDelegate>();
    }
}
