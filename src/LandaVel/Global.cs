/*
 * Static helpers for a Unity game, tied together by static state that lasts across scene loads.
 * Update should run once per frame before other users of this state: it measures real time, starts
 * at most one queued additive level load, pushes the combined time scale to Time.timeScale and
 * calls the registered static update delegates. Tooltips pass through three steps: AddTooltip
 * registers a drawing delegate under a string id, which controls use as GUIContent tooltip text;
 * RecordTooltip notes which id the GUI reports as hovered; OnGUIForTooltip prunes stale ids, then
 * sizes and draws a window for the hovered one. Level changes go through TransitionToNewLevel and
 * LoadLevel, which capture the screen, destroy registered objects and reset singletons by
 * reflection. Packing for string storage chains XML serialization, UTF-8, compression behind a
 * leading mode byte, and base64.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using ICSharpCode.SharpZipLib.BZip2;

namespace LandaVel
{
    /// <summary>
    /// Every member is static, so all state here lives for the whole session and is not reset when
    /// Application.LoadLevel replaces the scene.
    /// </summary>
    public class Global
    {
        /// <summary>
        /// TransitionToNewLevel destroys these objects just before it loads the next level, then
        /// replaces the list with a new empty one.
        /// </summary>
        public static List<UnityEngine.Object> ObjectsToDestroyOnLevelLoad = new List<UnityEngine.Object>();
        /// <summary>
        /// After Application.LoadLevel, LoadLevel calls the method named Reset on each non-null
        /// entry through InvokeMethod. Entries are never removed here.
        /// </summary>
        internal static List<object> AllSingletons = new List<object>();

        /// <summary>
        /// IsKeyPressed reads this list. IsKeyReleased compares it with KeysPressedLastFrame, so a
        /// key counts as released when it was down last frame and is not down this frame.
        /// </summary>
        public static List<KeyCode> KeysPressedThisFrame = new List<KeyCode>();
        public static List<KeyCode> KeysPressedLastFrame = new List<KeyCode>();
        public static List<KeyCode> KeysReleasedThisFrame = new List<KeyCode>();

        /// <summary>
        /// Used by IsCtrlDown only when no GUI event is current.
        /// </summary>
        private static bool _CtrlDown;
        private static bool _ShiftDown;
        /// <summary>
        /// The transition overlay instantiated most recently. It is reused instead of creating a
        /// new one while its LoadTransitionOverlay has not yet started playing its animation.
        /// </summary>
        private static GameObject LastTransitionInstantiated;
        /// <summary>
        /// Coroutine host created on demand when no BaseGameManager singleton exists.
        /// </summary>
        private static GameObject _InternalGameObject;
        /// <summary>
        /// RecordTooltip falls back to this id when the GUI reports no tooltip.
        /// SetDefaultOnGUIForTooltipForThisFrame sets it, and every Repaint in OnGUIForTooltip
        /// clears it, so callers must set it again each frame.
        /// </summary>
        private static string DefaultOnGUIForTooltipForThisFrame;
        /// <summary>
        /// Id of a tooltip that did not fit above the cursor. While that same tooltip stays the one
        /// drawn, its window keeps being placed below the cursor.
        /// </summary>
        private static string IDDrawOnBottomOfCursor;
        /// <summary>
        /// Offset added to GUILayoutUtility.GetLastRect in UpdatePositionFromLastLayoutRect, so a
        /// rect relative to the current layout area becomes a screen position.
        /// </summary>
        public static Rect GUICurrentLayoutPosition = new Rect();
        /// <summary>
        /// GUINewAnimatedImage adds to this list. GUIDrawAllScaledImages removes entries whose
        /// overlay is gone and places the rest.
        /// </summary>
        private static List<GUIPostDrawnImage> AnimatedImages = new List<GUIPostDrawnImage>();

        /// <summary>
        /// While true, CalculatedTimeScale is 0. Writing the field directly does not touch
        /// Time.timeScale until UpdateCalculatedTimeScale next runs, at the latest in the next
        /// Update.
        /// </summary>
        public static bool TimeBlocked = false;
        /// <summary>
        /// Backing value for TimeScale. Writing it directly skips the push to Time.timeScale that
        /// the property setter does.
        /// </summary>
        public static float _TimeScale = 1;
        /// <summary>
        /// Reset to 1 by UpdateTimeScaleForFrameChange the first time anything time-related is
        /// touched in a new frame.
        /// </summary>
        public static float _TimeScaleMultiplierThisFrame = 1;
        /// <summary>
        /// Frame number that _TimeBlockedForFrame and _TimeScaleMultiplierThisFrame belong to.
        /// </summary>
        private static int _LastTimeScaleFrame;
        private static bool _TimeBlockedForFrame;
        /// <summary>
        /// Update calls each delegate once per frame. It iterates over a copy, so a delegate may
        /// add or remove entries while it runs.
        /// </summary>
        public static List<DelegateUpdateStatic> DelegatesUpdateStatic = new List<DelegateUpdateStatic>();
        internal static List<DelegatePostLoadScene> DelegatesPostLoadScene = new List<DelegatePostLoadScene>();

        public static bool  IsServer
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Takes GUI.tooltip as the hovered id only during Repaint with GUI enabled, and only when
        /// it differs. EndTopLevelGUI calls this after its GUI is drawn. On its next Repaint,
        /// OnGUIForTooltip copies TooltipActivated into LastTooltip.
        /// </summary>
        public static void RecordTooltip()
        {
            if (GUI.enabled && !IsEqual(TooltipActivated, GUI.tooltip) && Event.current.type == EventType.Repaint)
            {
                TooltipActivated = GUI.tooltip;
            }
            // Null and empty both fall back to the frame's default id, which may itself be null.
            if (TooltipActivated == null || TooltipActivated.Length == 0)
            {
                TooltipActivated = DefaultOnGUIForTooltipForThisFrame;
            }
        }

        /// <summary>
        /// Recurses to the root first and joins names with dots. For example, Hand under Arm under
        /// Root gives "Root.Arm.Hand".
        /// </summary>
        public static string Path(GameObject o)
        {
            string path = string.Empty;
            if (o.transform.parent)
            {
                path = path + Path(o.transform.parent.gameObject) + ".";
            }
            return path + o.name;
        }

        public static int LayerHUD
        {
            get
            {
                // NameToLayer returns -1 for an unknown layer name, so the property falls back to
                // the default layer 0.
                if (LayerMask.NameToLayer("RE HUD") < 0)
                {
                    return 0;
                }
                return LayerMask.NameToLayer("RE HUD");
            }
        }

        public static int LayerGUI
        {
            get
            {
                // Same fallback to layer 0 as LayerHUD, for the "RE GUI" layer.
                if (LayerMask.NameToLayer("RE GUI") < 0)
                {
                    return 0;
                }
                return LayerMask.NameToLayer("RE GUI");
            }
        }

        /// <summary>
        /// Walks from the runtime type up through its base types. The first level that declares a
        /// method of this name, public or not, has it invoked with no arguments. Nothing happens if
        /// no level declares one.
        /// </summary>
        public static void InvokeMethod(object o, string methodName)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                // DeclaredOnly limits each lookup to one level, so the loop decides which
                // declaration is used and private base-class methods are still reached.
                BindingFlags flags = BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                if (t.GetMethod(methodName, flags) != null)
                {
                    t.InvokeMember(methodName, flags, null, o, null);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the existing component of type T, or adds one. A null or destroyed GameObject
        /// gives null.
        /// </summary>
        public static T Assure<T>(GameObject o) where T : Component
        {
            if (!o)
            {
                return null;
            }
            T component = o.GetComponent<T>();
            if (!component)
            {
                component = o.AddComponent<T>();
            }
            return component;
        }

        /// <summary>
        /// The cast holds because CopyComponentTo adds a component of the source's own runtime
        /// type.
        /// </summary>
        public static T CopyTo<T>(GameObject targetGO, T sourceComponent) where T : Component
        {
            return (T)CopyComponentTo(targetGO, sourceComponent);
        }

        /// <summary>
        /// Adds a component of the source's runtime type and copies only public fields (GetFields
        /// with no flags). Properties and non-public fields keep the new component's defaults.
        /// Reference-type fields end up pointing at the same objects as the source's.
        /// </summary>
        public static Component CopyComponentTo(GameObject targetGO, Component sourceComponent)
        {
            Component copy = targetGO.AddComponent(sourceComponent.GetType());
            foreach (FieldInfo f in sourceComponent.GetType().GetFields())
            {
                f.SetValue(copy, f.GetValue(sourceComponent));
            }
            return copy;
        }

        /// <summary>
        /// Creates a new T and copies the public fields read from the source's runtime type. This
        /// is a shallow copy: both objects share any reference-type field values.
        /// </summary>
        public static T ShallowCloneByReflection<T>(T sourceObject) where T : class, new()
        {
            T clone = new T();
            foreach (FieldInfo f in sourceObject.GetType().GetFields())
            {
                f.SetValue(clone, f.GetValue(sourceObject));
            }
            return clone;
        }

        /// <summary>
        /// Inside OnGUI, Event.current gives the live Ctrl state. Outside it Event.current is null,
        /// and the cached value set from outside is returned.
        /// </summary>
        internal static bool IsCtrlDown
        {
            get
            {
                if (Event.current != null)
                {
                    return Event.current.control;
                }
                return _CtrlDown;
            }
            set
            {
                _CtrlDown = value;
            }
        }

        /// <summary>
        /// Same pattern as IsCtrlDown, for Shift.
        /// </summary>
        internal static bool IsShiftDown
        {
            get
            {
                if (Event.current != null)
                {
                    return Event.current.shift;
                }
                return _ShiftDown;
            }
            set
            {
                _ShiftDown = value;
            }
        }

        /// <summary>
        /// True when the key is in this frame's pressed list or the current GUI event names it.
        /// Mouse0 and Mouse1 are matched by the event's button number alone; the event type is not
        /// tested here, unlike in IsKeyReleased.
        /// </summary>
        public static bool IsKeyPressed(KeyCode key)
        {
            if (KeysPressedThisFrame.Contains(key))
            {
                return true;
            }
            if (Event.current != null)
            {
                if (Event.current.keyCode == key)
                {
                    return true;
                }
                if (Event.current.button == 0 && key == KeyCode.Mouse0)
                {
                    return true;
                }
                if (Event.current.button == 1 && key == KeyCode.Mouse1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks in order: a down-last-frame-but-not-now transition in the key lists, the explicit
        /// released list, Input.GetKeyUp, and then the current GUI event. For the GUI event, a
        /// matching keyCode counts for any event type, while mouse buttons count only on MouseUp.
        /// </summary>
        public static bool IsKeyReleased(KeyCode key)
        {
            if (!KeysPressedThisFrame.Contains(key) && KeysPressedLastFrame.Contains(key))
            {
                return true;
            }
            if (KeysReleasedThisFrame.Contains(key))
            {
                return true;
            }
            if (Input.GetKeyUp(key))
            {
                return true;
            }
            if (Event.current != null)
            {
                if (Event.current.keyCode == key)
                {
                    return true;
                }
                if (Event.current.type == EventType.MouseUp)
                {
                    if (Event.current.button == 0 && key == KeyCode.Mouse0)
                    {
                        return true;
                    }
                    if (Event.current.button == 1 && key == KeyCode.Mouse1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Integer Random.Range excludes its upper bound, so the index runs from 0 to Count-1. For
        /// an empty list Range(0,0) returns 0 and the indexer throws.
        /// </summary>
        public static T Random<T>(List<T> list)
        {
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        /// <summary>
        /// Builds a predicate that tests name containment. AnimationState is checked separately
        /// because it does not derive from UnityEngine.Object. Any other type logs a warning and
        /// never matches.
        /// </summary>
        public static DIsValid<T> FilterNameContains<T>(string nameFragment)
        {
            return delegate(T o)
            {
                if (o as UnityEngine.Object)
                {
                    if ((o as UnityEngine.Object).name.Contains(nameFragment))
                    {
                        return true;
                    }
                }
                else if (o as AnimationState)
                {
                    if ((o as AnimationState).name.Contains(nameFragment))
                    {
                        return true;
                    }
                }
                else
                {
                    Debug.LogWarning("Unknown type " + o.GetType());
                }
                return false;
            };
        }

        /// <summary>
        /// Null or destroyed entries are skipped through Unity's bool conversion before the
        /// predicate sees them.
        /// </summary>
        public static List<T> Filter<T>(IEnumerable<T> list, DIsValid<T> d) where T : UnityEngine.Object
        {
            List<T> result = new List<T>();
            foreach (T o in list)
            {
                if (o && d(o))
                {
                    result.Add(o);
                }
            }
            return result;
        }

        /// <summary>
        /// Enumerates the Animation's states. A null or destroyed Animation gives an empty list
        /// rather than throwing.
        /// </summary>
        public static List<AnimationState> Filter(Animation a, DIsValid<AnimationState> d)
        {
            List<AnimationState> result = new List<AnimationState>();
            if (a)
            {
                foreach (AnimationState s in a)
                {
                    if (s && d(s))
                    {
                        result.Add(s);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns default(T) for a null or empty list.
        /// </summary>
        public static T First<T>(List<T> e)
        {
            if (e != null && e.Count > 0)
            {
                return e[0];
            }
            return default(T);
        }

        /// <summary>
        /// Returns the first element whose runtime type passes IsSubclassOf(T). That test is true
        /// only for types derived from T, not for T itself; with T = Component, for example, a
        /// Transform element matches.
        /// </summary>
        public static T First<T>(IEnumerable e)
        {
            if (e != null)
            {
                foreach (object o in e)
                {
                    if (o.GetType().IsSubclassOf(typeof(T)))
                    {
                        return (T)o;
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Starts every state whose name begins with the prefix. A crossFadeTime of 0 or less uses
        /// an immediate Play instead of CrossFade.
        /// </summary>
        public static void PlayWithPrefix(Animation a, string prefix, float crossFadeTime = 0)
        {
            if (a)
            {
                foreach (AnimationState s in a)
                {
                    if (s.name.StartsWith(prefix))
                    {
                        if (crossFadeTime > 0)
                        {
                            a.CrossFade(s.name, crossFadeTime);
                        }
                        else
                        {
                            a.Play(s.name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like PlayWithPrefix, but matches a substring anywhere in the name and returns the states
        /// it started, in enumeration order.
        /// </summary>
        public static List<AnimationState> PlayIfContains(Animation a, string containedString, float crossFadeTime)
        {
            List<AnimationState> played = new List<AnimationState>();
            if (a)
            {
                foreach (AnimationState s in a)
                {
                    if (s.name.Contains(containedString))
                    {
                        played.Add(s);
                        if (crossFadeTime > 0)
                        {
                            a.CrossFade(s.name, crossFadeTime);
                        }
                        else
                        {
                            a.Play(s.name);
                        }
                    }
                }
            }
            return played;
        }

        /// <summary>
        /// Fades a state out by running its time backwards by hand. normalizedSpeed is set to 0 so
        /// the animation system stops advancing the state. Each frame, normalizedTime drops by the
        /// saved speed times deltaTime and the weight copies it, so both reach 0 together; with
        /// speed 1 starting at time 1, that takes about one second. Times past 1 are clamped first.
        /// If the state still exists at the end, its speed is restored and it is disabled.
        /// </summary>
        private static IEnumerator PlayBackwardsFadedThenDisableCoroutine(AnimationState state)
        {
            float speed = state.normalizedSpeed;
            if (state.normalizedTime > 1)
            {
                state.normalizedTime = 1;
            }
            state.normalizedSpeed = 0;
            while (state && state.normalizedTime > 0)
            {
                state.normalizedTime -= speed * Time.deltaTime;
                state.weight = state.normalizedTime;
                yield return 1;
            }
            if (state)
            {
                state.normalizedSpeed = speed;
                state.enabled = false;
            }
        }

        /// <summary>
        /// Host for static coroutines. It is the BaseGameManager singleton when one exists.
        /// Otherwise it is a GameObject created on first use and created again after it has been
        /// destroyed; it is not marked DontDestroyOnLoad, so a scene load ends coroutines running
        /// on it.
        /// </summary>
        internal static MonoBehaviour InternalMonoBehavior
        {
            get
            {
                if (BaseGameManager.Singleton)
                {
                    return BaseGameManager.Singleton;
                }
                if (!_InternalGameObject)
                {
                    _InternalGameObject = new GameObject();
                    _InternalGameObject.AddComponent<AdvancedMonoBehavior>();
                    _InternalGameObject.name = "_InternalMonoBehavior";
                }
                return _InternalGameObject.GetComponent<MonoBehaviour>();
            }
        }

        /// <summary>
        /// The coroutine runs on InternalMonoBehavior and stops if that host is destroyed.
        /// </summary>
        public static void PlayBackwardsFadedThenDisable(AnimationState state)
        {
            InternalMonoBehavior.StartCoroutine(PlayBackwardsFadedThenDisableCoroutine(state));
        }

        /// <summary>
        /// Does nothing for a null object or one without an Animation. Only states that are
        /// currently enabled are faded.
        /// </summary>
        public static void PlayBackwardsFadedThenDisableAll(GameObject o)
        {
            if (!o || !o.animation)
            {
                return;
            }
            foreach (AnimationState s in o.animation)
            {
                if (s.enabled)
                {
                    PlayBackwardsFadedThenDisable(s);
                }
            }
        }

        /// <summary>
        /// Ordered from go itself up to the root.
        /// </summary>
        public static List<GameObject> ParentsAndThis(GameObject go)
        {
            List<GameObject> result = new List<GameObject>();
            for (Transform t = go.transform; t; t = t.parent)
            {
                result.Add(t.gameObject);
            }
            return result;
        }

        /// <summary>
        /// Results are concatenated in the order of the sources.
        /// </summary>
        public static List<T> GetInterfaces<T>(GameObject[] sources) where T : class
        {
            List<T> result = new List<T>();
            foreach (GameObject source in sources)
            {
                foreach (T i in GetInterfaces<T>(source))
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Filters every component with `as`, so T may be an interface type as well as a class.
        /// </summary>
        public static List<T> GetInterfaces<T>(GameObject source) where T : class
        {
            List<T> result = new List<T>();
            foreach (Component c in source.GetComponents<Component>())
            {
                if (c as T != null)
                {
                    result.Add(c as T);
                }
            }
            return result;
        }

        /// <summary>
        /// For example, two objects a and b give "2 Objects: Entry 0  : a, Entry 1  : b, ",
        /// trailing separator included.
        /// </summary>
        public static string ToString(object[] objects)
        {
            string result = objects.Length + " Objects: ";
            for (int i = 0; i < objects.Length; i++)
            {
                result = result + "Entry " + i + "  : " + objects[i] + ", ";
            }
            return result;
        }

        /// <summary>
        /// A destroyed component counts as false, so it gives null instead of throwing.
        /// </summary>
        public static GameObject GetGameObject(Component c)
        {
            if (c)
            {
                return c.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Skips null or destroyed components. A GameObject with several listed components appears
        /// more than once.
        /// </summary>
        public static List<GameObject> GetGameObjects<T>(List<T> source) where T : Component
        {
            List<GameObject> result = new List<GameObject>();
            foreach (Component c in source)
            {
                if (c)
                {
                    result.Add(c.gameObject);
                }
            }
            return result;
        }

        /// <summary>
        /// Collects every component of type T on each source, keeping source order.
        /// </summary>
        public static List<T> Get<T>(List<GameObject> sources) where T : Component
        {
            List<T> result = new List<T>();
            foreach (GameObject source in sources)
            {
                foreach (T c in source.GetComponents<T>())
                {
                    result.Add(c);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the nearest match, starting with source itself and moving up to the root. Null
        /// if none matches.
        /// </summary>
        public static T GetUpTree<T>(GameObject source) where T : Component
        {
            for (Transform t = source.transform; t; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns targetObject unchanged when parent is the target itself or one of its ancestors.
        /// Otherwise it returns a copy instantiated under parent, and the original stays where it
        /// was.
        /// </summary>
        public static GameObject AssureInTree(GameObject parent, GameObject targetObject)
        {
            if (!ParentsAndThis(targetObject).Contains(parent))
            {
                targetObject = AdvancedMonoBehavior.InstantiateAsChild(parent, targetObject);
            }
            return targetObject;
        }

        /// <summary>
        /// Returns the first state, in enumeration order, whose name starts with the prefix; null
        /// if none does.
        /// </summary>
        public static AnimationState GetStateStartingWith(Animation animation, string prefix)
        {
            foreach (AnimationState s in animation)
            {
                if (s.name.StartsWith(prefix))
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// The integer Random.Range excludes its upper bound, so j runs from 0 to i.
        /// </summary>
        public static void ShuffleInPlace(ArrayList source)
        {
            // Fisher–Yates from the back. Each position i is swapped with a random position at or
            // below it. With Count 3, i = 2 picks from 0–2 and then i = 1 picks from 0–1.
            for (int i = source.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                object temp = source[i];
                source[i] = source[j];
                source[j] = temp;
            }
        }

        /// <summary>
        /// Same shuffle as the ArrayList overload, for a typed list.
        /// </summary>
        public static void ShuffleInPlace<T>(List<T> source)
        {
            for (int i = source.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T temp = source[i];
                source[i] = source[j];
                source[j] = temp;
            }
        }

        /// <summary>
        /// Compares vertices only, not points on faces. The starting bound of 1,000,000 is a
        /// squared distance, so vertices more than 1000 units away are never chosen. If none is
        /// nearer, or the mesh has no vertices, the zero vector is returned.
        /// </summary>
        public static Vector3 ClosestPoint(Mesh m, Vector3 point)
        {
            Vector3 closest = new Vector3();
            float closestDistance = 1000000f;
            foreach (Vector3 vertex in m.vertices)
            {
                float distance = (vertex - point).sqrMagnitude;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = vertex;
                }
            }
            return closest;
        }

        /// <summary>
        /// Uses the first MeshRenderer on go or its children. The point is converted into that
        /// renderer's local space, matched to the nearest vertex, and converted back to world
        /// space. Without a renderer or MeshFilter, the input point comes back unchanged.
        /// </summary>
        public static Vector3 ClosestWorldPointOnVisibleMesh(GameObject go, Vector3 worldPoint)
        {
            MeshRenderer r = go.GetComponentInChildren<MeshRenderer>();
            if (r)
            {
                MeshFilter f = r.GetComponent<MeshFilter>();
                if (f)
                {
                    Vector3 local = ClosestPoint(f.mesh, r.transform.InverseTransformPoint(worldPoint));
                    return r.transform.TransformPoint(local);
                }
            }
            return worldPoint;
        }

        /// <summary>
        /// Wraps d so that it does nothing once go is destroyed, registers it through AddTooltip,
        /// and stores the returned id as the fallback that RecordTooltip uses this frame.
        /// </summary>
        public static void SetDefaultOnGUIForTooltipForThisFrame(GameObject go, string additionalString, DOnGUIForToolTip d)
        {
            DOnGUIForToolTip guarded = delegate()
            {
                if (go)
                {
                    d();
                }
            };
            DefaultOnGUIForTooltipForThisFrame = AddTooltip(go, additionalString, guarded);
        }

        /// <summary>
        /// Tolerates null and returns the same texture, so calls can be chained.
        /// </summary>
        public static Texture2D FixForGUI(Texture2D tex)
        {
            if (tex)
            {
                tex.filterMode = FilterMode.Trilinear;
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.anisoLevel = 2;
            }
            return tex;
        }

        /// <summary>
        /// Builds the id from the owner (instance ID for a GameObject, ToString for anything else)
        /// followed by additionalString. A GameObject with instance ID 1234 and "Icon" gives
        /// "1234Icon". Registering an existing id updates that holder instead of adding a
        /// duplicate. OnGUIForTooltip prunes holders that are not registered again within 3 frames.
        /// When GUI is disabled, a fixed placeholder id is returned and nothing is registered.
        /// </summary>
        public static string AddTooltip(object owner, string additionalString, DOnGUIForToolTip ongui)
        {
            if (!GUI.enabled)
            {
                return "<DisabledToolTip>";
            }
            string id = string.Empty;
            if (owner != null)
            {
                // An exact type test, so a GameObject owner is keyed by instance ID, not by its
                // name-based ToString.
                if (owner.GetType() == typeof(GameObject))
                {
                    id += ((GameObject)owner).GetInstanceID();
                }
                else
                {
                    id += owner.ToString();
                }
            }
            id += additionalString;
            // Linear search. IsEqual treats null and empty ids as the same.
            foreach (TooltipDelegateHolder holder in TooltipDelegates)
            {
                if (IsEqual(holder.id, id))
                {
                    holder.OnGUI = ongui;
                    holder.lastFrameSet = Time.frameCount;
                    holder.Owner = owner;
                    return holder.id;
                }
            }
            TooltipDelegateHolder newHolder = new TooltipDelegateHolder(owner, ongui);
            newHolder.id = id;
            newHolder.lastFrameSet = Time.frameCount;
            TooltipDelegates.Add(newHolder);
            return newHolder.id;
        }

        public static string AddTooltip(GameObject owner, DOnGUIForToolTip ongui)
        {
            return AddTooltip(owner, string.Empty, ongui);
        }

        /// <summary>
        /// Depth-first, pre-order, with t itself tested first. Returns the first exact name match
        /// or null.
        /// </summary>
        public static Transform FindDescendant(Transform t, string name)
        {
            if (t.name == name)
            {
                return t;
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Transform found = FindDescendant(t.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Each component is drawn uniformly from [-v, v]. For example, (1, 0, 2) gives x in [-1,
        /// 1], y = 0 and z in [-2, 2].
        /// </summary>
        public static Vector3 Random(Vector3 v)
        {
            v.x = UnityEngine.Random.Range(-v.x, v.x);
            v.y = UnityEngine.Random.Range(-v.y, v.y);
            v.z = UnityEngine.Random.Range(-v.z, v.z);
            return v;
        }

        /// <summary>
        /// Exact comparison with no tolerance, so a component of 1e-7 counts as non-zero.
        /// </summary>
        public static bool IsZero(Vector3 v)
        {
            if (v.x != 0)
            {
                return false;
            }
            if (v.y != 0)
            {
                return false;
            }
            if (v.z != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Screen position as a fraction of screen size relative to the centre. The centre gives
        /// (0, 0) and the right edge gives x = 0.5. Uses Camera.main.
        /// </summary>
        public static Vector2 NormalizedScreenOffsetFromCenter(GameObject o)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(o.transform.position);
            return new Vector2(p.x / Screen.width - 0.5f, p.y / Screen.height - 0.5f);
        }

        /// <summary>
        /// Turns the object's forward axis toward Camera.main's position.
        /// </summary>
        public static void PointAtCamera(GameObject o)
        {
            o.transform.rotation = Quaternion.LookRotation(Camera.main.transform.position - o.transform.position);
        }

        /// <summary>
        /// Sends OnAttachEffect to every script on the object. A missing receiver raises no error.
        /// </summary>
        public static void NotifyEffectAttached(GameObject objectToNotify, GameObject effectAttached)
        {
            objectToNotify.SendMessage("OnAttachEffect", effectAttached, SendMessageOptions.DontRequireReceiver);
        }

        internal static AutoFrameResetValue<bool> TooltipActiveThisFrame = new AutoFrameResetValue<bool>(false);
        /// <summary>
        /// Id of the tooltip currently shown. When it changes, OnGUIForTooltip restarts the fade
        /// and measures the window again.
        /// </summary>
        private static string TooltipToDisplay;
        /// <summary>
        /// Hovered id captured on the previous Repaint and compared during the next Layout.
        /// </summary>
        private static string LastTooltip;
        /// <summary>
        /// Registration record for one tooltip: its id, the drawing delegate, the owner that
        /// TooltipOnGUIDelegateObject exposes during drawing, and the frame of the last
        /// registration, which is used for pruning.
        /// </summary>
        private class TooltipDelegateHolder
        {
            internal DOnGUIForToolTip OnGUI;
            internal object Owner;
            internal string id;
            internal int lastFrameSet;
            internal TooltipDelegateHolder(object owner, DOnGUIForToolTip ongui)
            {
                OnGUI = ongui;
                Owner = owner;
            }
        }
        /// <summary>
        /// Drives the fade-in. The window alpha is Clamp(time × 3, 0, 1), so it is fully opaque
        /// after about 0.33 s.
        /// </summary>
        private static float TooltipTimeBeingDrawn;
        /// <summary>
        /// Layout passes since the tooltip changed. A value of 0 marks the invisible measuring
        /// pass.
        /// </summary>
        private static int TooltipFramesDrawn;
        /// <summary>
        /// Width chosen by the measuring loop and used for the window's content.
        /// </summary>
        private static int TooltipWidth;
        /// <summary>
        /// Height measured for the chosen width. It lifts the window above the cursor, or pushes it
        /// down when the window flips below.
        /// </summary>
        private static int TooltipCalculatedHeight;
        /// <summary>
        /// Screenshot taken just before a level load and kept across the load.
        /// </summary>
        public static Texture2D CapturedScreenForTransition;

        private static List<TooltipDelegateHolder> TooltipDelegates = new List<TooltipDelegateHolder>();
        private static string TooltipActivated;

        /// <summary>
        /// Cleared at the start of each OnGUIForTooltip call and then set to the holder matching
        /// TooltipToDisplay. DoTooltipWindow and TooltipStringIDBeingDrawn read it.
        /// </summary>
        private static TooltipDelegateHolder DelegateHolderToDraw = null;
        /// <summary>
        /// Gets the tooltip string ID being drawn this frame. This will only record if it is being drawn from a control created by the Global methods.
        /// </summary>
        /// <value>The tooltip string being drawn.</value>
        public static string TooltipStringIDBeingDrawn
        {
            get
            {
                if (DelegateHolderToDraw != null)
                {
                    return DelegateHolderToDraw.id;
                }
                return null;
            }
        }
        private static Rect TooltipWindowRect;
        /// <summary>
        /// A new id is taken from PopWindowID each time the displayed tooltip changes.
        /// </summary>
        private static int TooltipWindowID;

        /// <summary>
        /// Owner of the holder being drawn, set just before its delegate runs so the delegate can
        /// reach it.
        /// </summary>
        public static object TooltipOnGUIDelegateObject;

        /// <summary>
        /// Window callback for GUILayout.Window. It fades in, draws a backdrop box, and runs the
        /// tooltip delegate in a vertical group of the measured width. On Repaint it copies that
        /// group's height into TooltipWindowRect, so the next frame's window fits the content. With
        /// GUI disabled the alpha may climb to 2, the same alpha that StartTopLevelOnGUI uses for
        /// disabled GUI.
        /// </summary>
        private static void DoTooltipWindow(int windowID)
        {
            UIScaler.Enable(BaseGameManager.TooltipSkin);

            if (DelegateHolderToDraw != null)
            {
                int px1 = UIScaler.X(0.006f); 
                if (GUI.enabled)
                {
                    GUI.color = new Color(1, 1, 1, Mathf.Clamp(TooltipTimeBeingDrawn * 3, 0, 1));
                }
                else
                {
                    GUI.color = new Color(1, 1, 1, Mathf.Clamp(TooltipTimeBeingDrawn * 3, 0, 2));
                }

                GUI.Box(new Rect(0,0,TooltipWindowRect.width, TooltipWindowRect.height), string.Empty);
                TooltipOnGUIDelegateObject = DelegateHolderToDraw.Owner;
                GUILayout.BeginVertical(GUILayout.Width(TooltipWidth));
                DelegateHolderToDraw.OnGUI();
                GUILayout.EndVertical();

                if (Event.current.type == EventType.repaint)
                {
                    TooltipWindowRect.height = GUILayoutUtility.GetLastRect().height;
                }
            }
        }
        private static float _LastFrameRealtime;

        /// <summary>
        /// Unscaled seconds since the previous frame's Update, taken from realtimeSinceStartup, so
        /// TimeScale does not affect it.
        /// </summary>
        internal static float RealtimePassedThisFrame;
        /// <summary>
        /// Accumulated by Update and set to 0 by TransitionToNewLevel.
        /// </summary>
        internal static float RealtimeSinceLevelLoaded;
        /// <summary>
        /// Keeps Update to one run per frame, however many scripts call it.
        /// </summary>
        private static int LastUpdateFrame;
        /// <summary>
        /// LoadLevel sets this to 1, so the next Update frame only counts it down and starts no
        /// additive load.
        /// </summary>
        private static int WaitForLoadCount;
        /// <summary>
        /// Set to 0 by LoadLevel.
        /// </summary>
        public static int FramesSinceLevelLoaded;
        /// <summary>
        /// Frame on which Update last started an additive load. IsLoadingComplete reports false
        /// while this is above 0.
        /// </summary>
        public static int LoadedLevelAndUpdateIsNeededFrame;

        /// <summary>
        /// Call in OnGUI after the frame's other GUI. On Layout it prunes stale holders, advances
        /// the fade, and restarts measurement when the hovered id has changed. It then finds the
        /// holder for TooltipToDisplay, measures it invisibly on its first frame, places the window
        /// centred over the cursor and above it (below it when it would leave the top), and opens
        /// it with GUILayout.Window. On Repaint it stores the hovered id for the next frame and
        /// clears the per-frame default.
        /// </summary>
        public static void OnGUIForTooltip()
        {

            UIScaler.Enable(BaseGameManager.TooltipSkin);
            DelegateHolderToDraw = null;

            if (Event.current.type == EventType.Layout)
            {
                // Iterates backwards so RemoveAt does not shift entries still to be visited. A
                // holder last set on frame 100 is removed from frame 104 on.
                for (int i = TooltipDelegates.Count - 1; i >= 0; i--)
                {
                    if (Mathf.Abs(TooltipDelegates[i].lastFrameSet - Time.frameCount) > 3)
                    {
                        TooltipDelegates.RemoveAt(i);
                    }
                }


                // The fade clock starts after the third Layout pass. Each later pass adds the
                // frame's real time plus 0.01 s; at 60 fps that is about 0.027 s per pass, so full
                // alpha comes after roughly 13 passes.
                if (TooltipFramesDrawn > 2)
                {
                    TooltipTimeBeingDrawn += RealtimePassedThisFrame+0.01f;
                }
                TooltipFramesDrawn++;

                // LastTooltip comes from the previous Repaint. A change resets the fade and frame
                // count, shrinks the rect, and takes a new window id.
                if (TooltipToDisplay != LastTooltip)
                {
                    TooltipToDisplay = LastTooltip;
                    TooltipTimeBeingDrawn = 0;
                    TooltipFramesDrawn = 0;
                    TooltipWindowRect = new Rect(0, 0, 1, 1);
                    TooltipWindowID = PopWindowID();
                }
            }

            // Leaves early when nothing is registered, there is no default id, and no UI element
            // offers a tooltip. GUIDrawAllScaledImages is skipped too in that case.
            if (TooltipDelegates.Count == 0 && DefaultOnGUIForTooltipForThisFrame == null && !UIElementManager.ActiveOnGUIForTooltipElement)
            {
                return;
            }

            //Account for gui style border
            int styleBorder = 28;

            if (TooltipDelegates != null)
            {
                // Takes the first holder whose id equals TooltipToDisplay. A null and an empty id
                // count as equal.
                foreach (var o in TooltipDelegates)
                {
                    if (IsEqual(o.id, TooltipToDisplay))
                    {
                        DelegateHolderToDraw = o;
                        break;
                    }
                }
            }
            if (DelegateHolderToDraw != null && TooltipFramesDrawn >= 0)
            {
                // The measuring frame starts from a zero-size rect. Later frames cap the width at
                // 80% of the screen.
                if (TooltipFramesDrawn == 0)
                {
                    TooltipWindowRect.width = 0;
                    TooltipWindowRect.height = 0;
                }
                else
                {
                    if (TooltipWindowRect.width > Screen.width * 0.8f)
                    {
                        TooltipWindowRect.width = Screen.width * 0.8f;
                    }

                }
                // The window is centred horizontally on the cursor. Input.mousePosition counts y
                // from the bottom of the screen, so the converted mouse y is subtracted from
                // UIScaler.Y(1); the window is then raised by its measured height and the window
                // style's vertical borders.
                TooltipWindowRect.x = UIScaler.XFromScreen((int)Input.mousePosition.x) - TooltipWindowRect.width / 2;
                TooltipWindowRect.y = UIScaler.Y(1) - UIScaler.YFromScreen((int)Input.mousePosition.y)- TooltipCalculatedHeight - (GUI.skin.window.border.bottom + GUI.skin.window.border.top);


                // Keeps the window inside the screen horizontally, in UIScaler units.
                if (TooltipWindowRect.x < 0)
                {
                    TooltipWindowRect.x = 0;
                }
                if (TooltipWindowRect.x + TooltipWindowRect.width > UIScaler.X(1))
                {
                    TooltipWindowRect.x = (UIScaler.X(1)) - TooltipWindowRect.width;
                }

                // Once a tooltip has gone off the top, its id is remembered and it keeps being
                // drawn below the cursor while it stays displayed. Another id clears the memory.
                if (TooltipWindowRect.y < 0)
                {
                    IDDrawOnBottomOfCursor = DelegateHolderToDraw.id;
                }
                if (IDDrawOnBottomOfCursor == DelegateHolderToDraw.id)
                {
                    TooltipWindowRect.y += TooltipCalculatedHeight + styleBorder;
                }
                else
                {
                    IDDrawOnBottomOfCursor = null;
                }
                // Measuring pass with fully transparent colour. On Repaint it lays the content out
                // at 20 trial widths and keeps the best one. Layout emits the same 20 groups, so
                // both events see a matching set of layout calls.
                if (TooltipFramesDrawn == 0)
                {
                    Color prevColor = GUI.color;
                    GUI.color = new Color(0, 0, 0, 0); //Use clipping and draw transparent
                    if (Event.current.type == EventType.repaint)
                    {
                        // With the width at 0, the first trial is accepted unconditionally.
                        TooltipWidth = 0;

                        float leastScale = 0;
                        for (int i = 0; i < 20; i++)
                        {
                            // Trial widths step by a twentieth of the screen plus 25. On a
                            // 1000-pixel screen they are 25, 75, …, 975.
                            int width = (i * Screen.width / 20) + 25;
                            GUILayout.BeginVertical(GUILayout.MinWidth(width));
                            DelegateHolderToDraw.OnGUI();
                            GUILayout.EndVertical();
                            Rect r = GUILayoutUtility.GetLastRect();
                            float scaleGoal = r.height * 2.5f / r.width;
                            // && binds tighter than ||. A trial wins when its height × 2.5 / width
                            // is closer to 1 than the best so far and it is also shorter than the
                            // current best. A 250 × 100 result scores exactly 1.
                            if (Mathf.Abs(scaleGoal - 1) < Mathf.Abs(leastScale - 1) && TooltipWindowRect.height > r.height || TooltipWidth == 0)
                            {
                                leastScale = scaleGoal;
                                TooltipWindowRect = r;
                                TooltipWidth = (int)TooltipWindowRect.width;
                            }
                        }
                        // Only the size is kept. The position is set again each frame, and the
                        // height becomes TooltipCalculatedHeight.
                        TooltipWindowRect.x = 0;
                        TooltipWindowRect.y = 0;
                        TooltipCalculatedHeight = (int)TooltipWindowRect.height;
                    }
                    else if (Event.current.type == EventType.Layout)
                    {
                        for (int i = 0; i < 20; i++)
                        {
                            int width = (i * Screen.width / 20) + 25;
                            GUILayout.BeginVertical(GUILayout.Width(width));
                            DelegateHolderToDraw.OnGUI();
                            GUILayout.EndVertical();
                        }
                    }
                    GUI.color = prevColor;
                }
                //Reset calculated width so we can recalculate for next tooltip
                TooltipWindowRect.width = TooltipWidth;
                // GUILayout.Window returns the rect after layout, and it is stored for the next
                // frame. BringWindowToFront keeps the tooltip above other windows.
                TooltipWindowRect = GUILayout.Window(TooltipWindowID, TooltipWindowRect, DoTooltipWindow, (Texture)null);
                GUI.BringWindowToFront(TooltipWindowID);
                // Raised each time a tooltip window is opened, with the reset distance set to 5
                // each time.
                TooltipActiveThisFrame.Value = true;
                TooltipActiveThisFrame.ResetFrameDifference = 5;
            }
            if (Event.current.type == EventType.Repaint)
            {
                // Captures the hovered id from this Repaint for the next Layout's change check.
                if (!IsEqual(LastTooltip, TooltipActivated))
                {
                    LastTooltip = TooltipActivated;
                }
                // An active UI element's tooltip replaces the GUI-reported one. Its delegate is
                // registered under the element's GameObject, and that id is shown.
                if (UIElementManager.ActiveOnGUIForTooltipElement)
                {
                    LastTooltip = AddTooltip(UIElementManager.ActiveOnGUIForTooltipElement.gameObject, UIElementManager.ActiveOnGUIForTooltipElement.TooltipOnGUIDelegate);
                }
                // The default id lasts one frame. SetDefaultOnGUIForTooltipForThisFrame has to be
                // called again before the next Repaint.
                DefaultOnGUIForTooltipForThisFrame = null;
            }

            // Runs last so overlay images are placed after all GUI code has updated their rects.
            GUIDrawAllScaledImages();
        }

        


        /// <summary>
        /// True if any UIBase in the scene reports that it blocks time. The scene is searched on
        /// every call.
        /// </summary>
        internal static bool IsTimeBlocked()
        {
            UIBase[] objects = (UIBase[])UnityEngine.Object.FindSceneObjectsOfType(typeof(UIBase));


            foreach(UIBase o in objects)
            {
                if (o.IsBlockingTime())
                {
                    return true;
                }
            }
            return false;

        }

        /// <summary>
        /// Gives exactly one entry per source, in the same order, with null where the component is
        /// missing, so indices stay aligned with the source list.
        /// </summary>
        public static List<T> GetSequenced<T, S>(List<S> source)
            where T : Component
            where S : Component
        {
            List<T> result = new List<T>();

            foreach (Component v in source)
            {
                result.Add(v.GetComponent<T>());
            }

            return result;
        }

        /// <summary>
        /// Each element is taken as a T directly, or treated as a GameObject and resolved through
        /// AdvancedMonoBehavior.Get. Order and count match the source.
        /// </summary>
        public static List<T> GetSequenced<T>(List<object> source)
            where T : Component
        {
            List<T> result = new List<T>();

            foreach (object o in source)
            {
                // The cast to UnityEngine.Object makes the test use Unity's equality, so a
                // destroyed component goes to the GameObject branch like a non-T element.
                if ((UnityEngine.Object)(o as T) != null)
                {
                    result.Add(o as T);
                }
                else
                {
                    result.Add(AdvancedMonoBehavior.Get<T>(o as GameObject));
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the image only on Repaint and only while the caller's reference is null; the
        /// caller keeps it through ref. The prefab is instantiated, every material in its branch is
        /// made fully transparent, and the overlay is parked at x = -10000 until
        /// GUIDrawAllScaledImages positions it. Once the image exists, later calls return it
        /// unchanged and ignore the image argument.
        /// </summary>
        public static GUIPostDrawnImage GUINewAnimatedImage(ref GUIPostDrawnImage i, Texture2D image, UIElement elementPrefab)
        {
            if (Event.current.type != EventType.repaint)
            {
                return i;
            }

            if (!elementPrefab)
            {
                Debug.LogError("No prefab supplied");
                return i;
            }
            if (i == null)
            {
                i = new GUIPostDrawnImage();
                AnimatedImages.Add(i);
                i.UIElementOverlay = (AdvancedMonoBehavior.Get<UIElement>((GameObject)UnityEngine.Object.Instantiate(elementPrefab.gameObject)));
                i.Image = image;
                OnBranchMaterials(i.UIElementOverlay.gameObject, delegate(Material m)
                    {
                    m.color = new Color(0, 0, 0, 0);
                    });
                i.UIElementOverlay.transform.position = new Vector3(-10000, 0, 0);
            }

            return i;
        }
        public static bool IsWebPlayer
        {
            get
            {
                return Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer;
            }
        }
        /// <summary>
        /// Starts a top-level OnGUI pass. GUI is enabled again, then disabled if any active
        /// UIElementManager blocks input for others. GUI.color is then set from
        /// EnabledOrDisabledControlColorMultiplier on all three channels, with alpha 2 while
        /// disabled and 1 otherwise; SlideTowardsThisFrame(0.5f) is called only in the disabled
        /// case.
        /// </summary>
        public static void StartTopLevelOnGUI()
        {
            GUI.enabled = true;
            foreach (UIElementManager e in UIElementManager.ActiveElementManagers)
            {
                if ((e != null) && e.BlockInputForOthers)
                {
                    GUI.enabled = false;
                    GUI.color = new Color(0.7f, 0.7f, 0.7f, 2f);
                }
            }
            if (!GUI.enabled)
            {
                EnabledOrDisabledControlColorMultiplier.SlideTowardsThisFrame(0.5f);

                GUI.color = new Color(EnabledOrDisabledControlColorMultiplier, EnabledOrDisabledControlColorMultiplier, EnabledOrDisabledControlColorMultiplier, 2f);
            }
            else
            {
                GUI.color = new Color(EnabledOrDisabledControlColorMultiplier, EnabledOrDisabledControlColorMultiplier, EnabledOrDisabledControlColorMultiplier, 1);
            }
            
        }
        static AutoSlideAndDecayFloat EnabledOrDisabledControlColorMultiplier = new AutoSlideAndDecayFloat(1, 0.8f, 1.2f);
        /// <summary>
        /// Ends the pass begun by StartTopLevelOnGUI. RecordTooltip comes last so the hovered
        /// tooltip reflects every control drawn in this pass.
        /// </summary>
        public static void EndTopLevelGUI(UIElementManager managerToDrawOverlayFor)
        {
            if (managerToDrawOverlayFor)
            {
                managerToDrawOverlayFor.DrawScreenTextureForOnGUI();
            }


            RecordTooltip();
        }
        /// <summary>
        /// Replaces, in place, each non-null material with the first entry in mats whose name
        /// starts with its name. For example, "Metal" is replaced by "Metal (Instance)", though
        /// also by any other name beginning "Metal". Materials with no match stay as they are.
        /// </summary>
        public static void ReplaceWithInstancedMats(Material[] matsToChange, Material[] mats)
        {
            for (int i = 0; i < matsToChange.Length; i++)
            {

                Material m = matsToChange[i];
                if (m)
                {
                    foreach (Material m2 in mats)
                    {
                        if (m2 != null && m2.name.StartsWith(m.name))
                        {
                            m = m2;
                            break;
                        }
                    }
                    matsToChange[i] = m;
                }
            }
        }
        /// <summary>
        /// FIFO queue of scene names. Update starts one per frame.
        /// </summary>
        private static List<string> LevelsNeedingLoadAdditive = new List<string>();

        /// <summary>
        /// Puts each matching state on its own consecutive layer before cross-fading, so the fades
        /// run side by side instead of replacing each other. With startLayer 2 and three matches,
        /// they use layers 2, 3 and 4.
        /// </summary>
        public static void CrossFadeAnimationsWithPrefixOnUniqueLayer(GameObject o, string animationPrefix, float crossFadeTime, int startLayer)
        {
            foreach (AnimationState s in o.animation)
            {
                if (s && s.name.StartsWith(animationPrefix))
                {
                    s.layer = startLayer;
                    startLayer++;
                    o.animation.CrossFade(s.name, crossFadeTime);
                }
            }
        }

        public static void GUIUpdateUntilAnimationComplete(ref GUIPostDrawnImage i, Rect rect)
        {

            // Completion is judged on the overlay Animation's default clip. Past 0.99 normalized
            // time the overlay is destroyed and the caller's reference set to null, so the next
            // GUINewAnimatedImage call creates a fresh overlay.
            if (i.UIElementOverlay.animation[i.UIElementOverlay.animation.clip.name].normalizedTime > 0.99f)
            {
                i.Die();
                i = null;
            }
            else
            {
                i.UpdatePosition(
                    rect
                    );

            }
        }
        /// <summary>
        /// Runs last in the frame's GUI. Images whose overlay has died are dropped; on Repaint the
        /// others are placed at their last screen centre and size under the current GUI matrix.
        /// </summary>
        private static void GUIDrawAllScaledImages()
        {
            // A destroyed overlay tests false, so entries destroyed by a scene load are removed as
            // well.
            AnimatedImages.RemoveAll(delegate(GUIPostDrawnImage i) { return !i.UIElementOverlay; });
            if (Event.current.type != EventType.Repaint)
                return;
            foreach (GUIPostDrawnImage i in AnimatedImages)
            {
                i.UIElementOverlay.SetScreenPosition(i.ScreenCenter, 0);
                i.UIElementOverlay.SetScreenScale(i.ScreenSize);
                // Stamps the frame on which the image was last placed.
                i.LastFrameDrawn = Time.frameCount;
            }
        }
        /// <summary>
        /// Same as GUIUpdateUntilAnimationComplete, but the position comes from the last GUILayout
        /// rect shifted by GUICurrentLayoutPosition.
        /// </summary>
        public static void GUILayoutUpdateUntilAnimationComplete(ref GUIPostDrawnImage i)
        {
            if (i.UIElementOverlay.animation[i.UIElementOverlay.animation.clip.name].normalizedTime > 0.99f)
            {
                i.Die();
                i = null;
            }
            else
            {
                i.UpdatePositionFromLastLayoutRect();
            }
        }
        /// <summary>
        /// Not complete while additive loads are queued, or while LoadedLevelAndUpdateIsNeededFrame
        /// is still above 0.
        /// </summary>
        public static bool IsLoadingComplete
        {
            get
            {
                if (LevelsNeedingLoadAdditive.Count > 0)
                {
                    return false;
                }

                if (LoadedLevelAndUpdateIsNeededFrame > 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Lazy per-frame reset. The first time-related access in a new frame clears the one-frame
        /// block and sets the multiplier back to 1, so one-frame settings never carry over.
        /// </summary>
        private static void UpdateTimeScaleForFrameChange()
        {
            if (_LastTimeScaleFrame != Time.frameCount)
            {
                _LastTimeScaleFrame = Time.frameCount;
                _TimeBlockedForFrame = false;
                _TimeScaleMultiplierThisFrame = 1;
            }
        }

        public static bool TimeBlockedForFrame
        {
            get
            {
                UpdateTimeScaleForFrameChange();
                return _TimeBlockedForFrame;
            }
            // Setting the one-frame block pushes it to Time.timeScale straight away, as the
            // multiplier does.
            set
            {
                UpdateTimeScaleForFrameChange();
                _TimeBlockedForFrame = value;
                UpdateCalculatedTimeScale();
            }
        }

        public static float TimeScale
        {
            get
            {
                return _TimeScale;
            }
            set
            {
                // Time.timeScale is only written when the value actually changes.
                if (value != _TimeScale)
                {
                    UpdateTimeScaleForFrameChange();
                    _TimeScale = value;
                    UpdateCalculatedTimeScale();
                }
            }
        }

        /// <summary>
        /// Returns 0 while either block is active, otherwise scale × multiplier; TimeScale 2 with a
        /// multiplier of 0.5 gives 1.
        /// </summary>
        public static float CalculatedTimeScale
        {
            get
            {
                UpdateTimeScaleForFrameChange();
                if (TimeBlocked || TimeBlockedForFrame)
                {
                    return 0;
                }
                return TimeScale * TimeScaleMultiplierThisFrame;
            }
        }

        /// <summary>
        /// Called by the setters and by every Update. A multiplier or block set in one frame is
        /// therefore undone when the next frame's Update recomputes the scale.
        /// </summary>
        private static void UpdateCalculatedTimeScale()
        {
            Time.timeScale = CalculatedTimeScale;
        }

        public static float TimeScaleMultiplierThisFrame
        {
            get
            {
                UpdateTimeScaleForFrameChange();
                return _TimeScaleMultiplierThisFrame;
            }
            set
            {
                UpdateTimeScaleForFrameChange();
                _TimeScaleMultiplierThisFrame = value;
                UpdateCalculatedTimeScale();
            }
        }

        /// <summary>
        /// WaitForSeconds counts scaled time, so while TimeScale is 0 or time is blocked, the
        /// callback waits. A null delegate is skipped.
        /// </summary>
        private static IEnumerator CallInSecondsCoroutine(float seconds, DCallInSeconds d)
        {
            yield return new WaitForSeconds(seconds);
            if (d != null)
            {
                d();
            }
        }

        /// <summary>
        /// Runs on InternalMonoBehavior. If that host is destroyed before the delay ends, the call
        /// never happens.
        /// </summary>
        public static void CallInSeconds(float seconds, DCallInSeconds d)
        {
            InternalMonoBehavior.StartCoroutine(CallInSecondsCoroutine(seconds, d));
        }

        /// <summary>
        /// Renderer.materials hands back this renderer's own material instances, so other renderers
        /// sharing the material are unaffected.
        /// </summary>
        public static void Colorize(Renderer r, Color color)
        {
            if (r)
            {
                foreach (Material m in r.materials)
                {
                    Colorize(m, color);
                }
            }
        }

        /// <summary>
        /// Prefers _Color, then _TintColor, and falls back to white when the shader has neither.
        /// </summary>
        public static Color GetColor(Material m)
        {
            if (m.HasProperty("_Color"))
            {
                return m.GetColor("_Color");
            }
            if (m.HasProperty("_TintColor"))
            {
                return m.GetColor("_TintColor");
            }
            return Color.white;
        }

        /// <summary>
        /// Replaces RGB but keeps each property's own alpha. Red applied to a material with alpha
        /// 0.3 gives (1, 0, 0, 0.3). Both properties are updated when both exist.
        /// </summary>
        public static void Colorize(Material m, Color color)
        {
            Color c = color;
            if (m.HasProperty("_Color"))
            {
                c.a = m.color.a;
                m.color = c;
            }
            if (m.HasProperty("_TintColor"))
            {
                c.a = m.GetColor("_TintColor").a;
                m.SetColor("_TintColor", c);
            }
        }

        /// <summary>
        /// Update this instance. Do this once at the very begginging of the first script executed that uses this class.
        /// </summary>
        public static void Update()
        {
            // Only the first call in a frame does any work.
            if (LastUpdateFrame != Time.frameCount)
            {
                // On the first frame, _LastFrameRealtime is still 0, so the delta equals the whole
                // time since startup.
                RealtimePassedThisFrame = Time.realtimeSinceStartup - _LastFrameRealtime;
                _LastFrameRealtime = Time.realtimeSinceStartup;
                RealtimeSinceLevelLoaded += RealtimePassedThisFrame;
                LastUpdateFrame = Time.frameCount;
                // After LoadLevel the queue waits one frame. After that, at most one additive
                // level is started per frame.
                if (WaitForLoadCount > 0)
                {
                    WaitForLoadCount--;
                }
                else if (LevelsNeedingLoadAdditive.Count > 0)
                {
                    string levelNextToLoad = LevelsNeedingLoadAdditive[0];
                    Debug.Log("Loading additive " + (levelNextToLoad));
                    LevelsNeedingLoadAdditive.RemoveAt(0);
                    Application.LoadLevelAdditive(levelNextToLoad);
                    LoadedLevelAndUpdateIsNeededFrame = Time.frameCount;
                }

                // Pushes the scale for the new frame, which also clears last frame's one-frame
                // block and multiplier.
                UpdateCalculatedTimeScale();
                // Holding P, R and D together deletes all PlayerPrefs, and does so again on every
                // frame the keys stay down.
                if (Input.GetKey(KeyCode.P) && Input.GetKey(KeyCode.R) && Input.GetKey(KeyCode.D))
                {
                    Debug.LogWarning("Preferences Deleted");
                    PlayerPrefs.DeleteAll();
                }
                UIElementManager.UpdateInputBlocked();
                // Iterates over a copy, so delegates may change the list while it is being
                // iterated.
                foreach (DelegateUpdateStatic d in DelegatesUpdateStatic.ToArray())
                {
                    d();
                }
            }
        }
        public static void LoadLevelAdditive(string name)
        {
            LevelsNeedingLoadAdditive.Add(name);
        }
        /// <summary>
        /// Needs BaseGameManager.Singleton, which hosts the coroutine directly without the
        /// InternalMonoBehavior fallback.
        /// </summary>
        public static void LoadLevelWithTransition(string name, GameObject transition = null)
        {
            BaseGameManager.Singleton.StartCoroutine(TransitionToNewLevel(name, transition));
        }
        /// <summary>
        /// Resets time and tooltip state, captures the current frame into
        /// CapturedScreenForTransition behind a transition overlay kept across the load, destroys
        /// the registered objects, and then calls LoadLevel.
        /// </summary>
        private static IEnumerator TransitionToNewLevel(string levelToLoad, GameObject transition)
        {
            //If we aren't specifying a transition, use the default
            if (!transition && BaseGameManager.Singleton)
            {
                transition = BaseGameManager.Singleton.DefaultLoadTransition;
            }
            //Unblock time before we begin trasnition 
            TimeBlocked = false;

            Debug.Log("About to yield for end of frame");
            // ReadPixels below reads the rendered frame, so it waits until rendering for this
            // frame is finished.
            yield return new WaitForEndOfFrame();
            RealtimeSinceLevelLoaded = 0;



            // Every active GameObject is told the name of the level being loaded.
            BroadcastMessageToAll("OnStartTransitionToNewLevel", levelToLoad);

            // Tooltip registrations and scaled skin copies are dropped; each skin copy is
            // destroyed first.
            TooltipDelegates.Clear();

            foreach (GUISkin s in UIScaler.SkinCopies.Values)
            {
                if (s)
                {
                    UnityEngine.Object.Destroy(s);
                }
            }


            UIScaler.SkinCopies.Clear();




            // A transition overlay that has not yet started its animation is reused. It is moved
            // to the scene root because a child is destroyed along with its parent.
            if (LastTransitionInstantiated && !AdvancedMonoBehavior.Get<LoadTransitionOverlay>(LastTransitionInstantiated).StartedPlayingAniamtion)
            {
                Debug.Log("Transition is still valid, not creating new transition.");
                LastTransitionInstantiated.transform.parent = null;
            }
            else if(transition)
            {
                LastTransitionInstantiated = (GameObject)UnityEngine.Object.Instantiate(transition);

                int w = Screen.width;
                int h = Screen.height;

                // The previous capture is destroyed before a new screen-sized RGB24 texture
                // without mipmaps replaces it.
                if (CapturedScreenForTransition)
                {
                    UnityEngine.Object.Destroy(CapturedScreenForTransition);
                }

                CapturedScreenForTransition = new Texture2D(w, h, TextureFormat.RGB24, false);

                CapturedScreenForTransition.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                CapturedScreenForTransition.Apply();

                CapturedScreenForTransition.filterMode = FilterMode.Trilinear;

                // Both the capture and the overlay are kept through the coming scene load.
                UnityEngine.Object.DontDestroyOnLoad(CapturedScreenForTransition);
                UnityEngine.Object.DontDestroyOnLoad(LastTransitionInstantiated);
                Debug.Log("ScreenCapturedForTransition");
            }


            Debug.Log("Transitioning to " + levelToLoad);
            foreach (UnityEngine.Object o in ObjectsToDestroyOnLevelLoad)
            {
                UnityEngine.Object.DestroyObject(o);
            }
            // A new list replaces the old one, so nothing destroyed here is destroyed a second
            // time.
            ObjectsToDestroyOnLevelLoad = new List<UnityEngine.Object>();
            LoadLevel(levelToLoad);
        }
        /// <summary>
        /// Sets WaitForLoadCount so the additive queue pauses for one Update frame, and resets
        /// FramesSinceLevelLoaded. After requesting the load it calls Reset on each registered
        /// singleton, iterating over a copy so Reset may change AllSingletons.
        /// </summary>
        public static void LoadLevel(string name)
        {
            WaitForLoadCount = 1;
            FramesSinceLevelLoaded = 0;

            //Reset these before we load a new level for other scripts that may have other_scripts.Reset in their update

            Application.LoadLevel(name);


            foreach (object o in AllSingletons.ToArray())
            {
                if (o != null)
                {
                    InvokeMethod(o, "Reset");
                }
            }


        }
        /// <summary>
        /// Unity's bool conversion removes destroyed components as well as null ones.
        /// </summary>
        public static void RemoveNullComponent<T>(List<T> list) where T : Component
        {
            list.RemoveAll(
                delegate(T t)
            {
                return !t;
            }
                );
        }
        /// <summary>
        /// For subclasses of Component, entries are tested through Unity's bool conversion, so
        /// destroyed ones are removed; other types use a plain null check. IsSubclassOf is strict,
        /// so T = Component itself takes the plain branch.
        /// </summary>
        public static void RemoveNull<T>(List<T> list) where T : class
        {
            if (typeof(T).IsSubclassOf(typeof(Component)))
            {
                list.RemoveAll(
                    delegate(T t)
                {
                    return !(t as Component);
                }
                    );
            }
            else
            {
                list.RemoveAll(
                    delegate(T t)
                {
                    return t == null;
                }
                    );
            }
        }
        /// <summary>
        /// Replaces the caller's array with a new, compacted one.
        /// </summary>
        public static void RemoveNull<T>(ref T[] list) where T : class
        {
            List<T> l = new List<T>(list);

            RemoveNull<T>(l);
            list = l.ToArray();
        }
        /// <summary>
        /// Cache of transparent textures keyed by size, used by GetEmptyImage(width, height).
        /// </summary>
        private static List<Texture2D> EmptyTextures = new List<Texture2D>();
        /// <summary>
        /// Fills a new texture with Color(), which is transparent black, only when image is null or
        /// destroyed. An existing image is returned as it is, even if its size differs.
        /// </summary>
        public static Texture2D GetEmptyImage(ref Texture2D image, int width, int height)
        {
            if (!image)
            {
                Color c = new Color();
                image = new Texture2D(width, height);
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        image.SetPixel(x, y, c);
                    }
                }
                image.Apply();
            }
            return image;
        }
        /// <summary>
        /// Determines whether the specified generic and toCheck are related.
        /// </summary>
        /// <returns><c>true</c> if the specified generic and toCheck are related; otherwise, <c>false</c>.</returns>
        /// <param name="generic">Generic.</param>
        /// <param name="toCheck">To check.</param>
        public static bool IsSubclass(System.Type generic, System.Type toCheck)
        {
            // Walks toCheck and its base classes, comparing generic definitions.
            // IsSubclass(typeof(List<>), T) is true for a class T derived from List<int>, and for
            // List<int> itself. Interfaces are not visited.
            while (toCheck != typeof(object))
            {
                System.Type c = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == c)
                {
                    return true;
                }
                toCheck = toCheck.BaseType;
            }
            return false;
        }

        /// <summary>
        /// Returns a fractional index by linear interpolation between neighbours. With {0, 10, 30}:
        /// 20 gives 1 + 10/20 = 1.5, -5 gives -0.5, and anything at or above 30 gives 2. The values
        /// must rise strictly, or the division can be by zero.
        /// </summary>
        public static float GetFloatIndexFromSortedArray(float[] a, float value)
        {
            for (int i = 1; i < a.Length; i++)
            {
                if (value < a[i])
                {
                    return i - 1 + (value - a[i - 1]) / (a[i] - a[i - 1]);
                }
            }
            return (a.Length - 1);
        }
        /// <summary>
        /// Maps 0–1 across the whole array. With {0, 10, 30}, 0.75 gives index 1.5 and Lerp(10, 30,
        /// 0.5) = 20; 1 or more gives the last value. Below 0 the cast truncates toward zero, and
        /// Mathf.Lerp clamps t, so the first value comes back.
        /// </summary>
        public static float LerpFromSortedArray(float[] a, float normalizedLookup)
        {
			float index = normalizedLookup * (a.Length - 1);
			int i1 = (int) (index);
			if (i1 >= a.Length - 1)
            {
                return a[a.Length - 1];
            }
			return Mathf.Lerp(a[i1], a[i1+1], index - i1);
        }
        public static Texture2D GetEmptyImage(int width, int height)
        {
            // Destroyed cache entries compare equal to null and are dropped first.
            EmptyTextures.RemoveAll(delegate(Texture2D t)
            {
                return t == null;
            }
                                    );
            foreach (Texture2D t in EmptyTextures)
            {
                // Textures are shared among all callers asking for the same size.
                if (t.width == width && t.height == height)
                {
                    return t;
                }
            }

            Texture2D image = null;
            GetEmptyImage(ref image, width, height);


            EmptyTextures.Add(image);

            return image;
        }


        /// <summary>
        /// Counter for window ids, starting at 0. Ids are handed out and never reused.
        /// </summary>
        static int currentWindowID;
        public static int PopWindowID()
        {
            int i = currentWindowID;
            currentWindowID++;
            return i;
        }
        public delegate void OnGUINestedFromLastRectDelegate(Rect area, object context);
        private class OnGUINestedFromLastRectEntry
        {
            internal OnGUINestedFromLastRectDelegate d;
            internal object context;
            internal Rect lastRect;
        }
        static List<OnGUINestedFromLastRectEntry> _OnGUINestedFromLastRectDelegates = new List<OnGUINestedFromLastRectEntry>();
        /// <summary>
        /// Stores the delegate with its rect and context. It runs later, when
        /// GUIPopNestedBeginEndAreas is called.
        /// </summary>
        public static void GUINestedBeginEndArea(Rect area, OnGUINestedFromLastRectDelegate d, object context)
        {
            OnGUINestedFromLastRectEntry entry = new OnGUINestedFromLastRectEntry();
            entry.d = d;
            entry.context = context;
            entry.lastRect = area;
            _OnGUINestedFromLastRectDelegates.Add(entry);
        }

        /// <summary>
        /// Runs the deferred delegates in the order they were added, then empties the list for the
        /// next pass.
        /// </summary>
        public static void GUIPopNestedBeginEndAreas()
        {
            foreach (OnGUINestedFromLastRectEntry e in _OnGUINestedFromLastRectDelegates)
            {
                e.d(e.lastRect, e.context);
            }
            _OnGUINestedFromLastRectDelegates.Clear();
        }

        public static void GUILayoutLabel(int width, int height, Texture2D actualImage)
        {
            GUILayoutLabel(width, height, actualImage, ScaleMode.ScaleToFit);
        }
        /// <summary>
        /// A transparent placeholder of the requested size reserves the layout space. The real
        /// texture is then drawn into that rect with the given ScaleMode. A width or height of 0
        /// lets the label stretch in that direction.
        /// </summary>
        public static void GUILayoutLabel(int width, int height, Texture2D actualImage, ScaleMode mode)
        {
            Texture2D image = GetEmptyImage(width, height);

            GUIStyle normalLabelWithStretch = new GUIStyle(GUI.skin.label);
            normalLabelWithStretch.stretchWidth = width == 0 ? true : false;
            normalLabelWithStretch.stretchHeight = height == 0 ? true : false;
            GUILayout.Label(image, normalLabelWithStretch);
            Rect r = GUILayoutUtility.GetLastRect();
            GUI.DrawTexture(r, actualImage, mode, true);
        }
        /// <summary>
        /// The click result comes from the placeholder button. The real texture is drawn over it
        /// with ScaleToFit.
        /// </summary>
        public static bool GUILayoutButton(int width, int height, Texture2D actualImage)
        {
            Texture2D image = GetEmptyImage(width, height);

            bool b = GUILayout.Button(image);
            Rect r = GUILayoutUtility.GetLastRect();

            GUI.DrawTexture(r, actualImage, ScaleMode.ScaleToFit, true);
            return b;
        }
        /// <summary>
        /// Sizes the slot from the texture's own size: a 128×64 image at scale 0.5 gets 64×32. The
        /// button overload also multiplies by UIScaler.OriginalToSourceRatio.
        /// </summary>
        public static void GUILayoutLabel(float scale, Texture2D actualImage)
        {
            GUILayoutLabel((int)(actualImage.width * scale), (int)(actualImage.height * scale), actualImage);
        }
        public static bool GUILayoutButton(float scale, Texture2D actualImage)
        {
            return GUILayoutButton((int)(actualImage.width * scale * UIScaler.OriginalToSourceRatio), (int)(actualImage.height * scale * UIScaler.OriginalToSourceRatio), actualImage);
        }
        public static void GUILayoutSingleLineLabel(string text, int fontSize)
        {
            GUIStyle s = Sized(fontSize, GUI.skin.label);
            s.wordWrap = false;
            GUILayout.Label(text, s);
        }
        /// <summary>
        /// Returns a modified copy with the given size and the current skin's font; the style
        /// passed in is left unchanged.
        /// </summary>
        public static GUIStyle Sized(int fontSize, GUIStyle i)
        {
            return new GUIStyle(i) { fontSize = fontSize,font = GUI.skin.font };
        }
        public delegate bool OnGUICreateControlForList(int currentIndex);
        /// <summary>
        /// Calls d with indices 0, 1, 2, … until it returns false. Lines hold elementsPerLine calls
        /// each, with 0 meaning a single line: rows when horizontal, columns otherwise, inside an
        /// outer group of the other direction. With 3 per row and d false at 7, the rows hold calls
        /// 0–2, 3–5 and 6–7.
        /// </summary>
        public static void OnGUIList(OnGUICreateControlForList d, bool horizontal, int elementsPerLine)
        {
            int i = 0;
            int perLine = 0;
            bool keepGoing = true;

            if (!horizontal)
            {
                GUILayout.BeginHorizontal();
            }
            else
            {
                GUILayout.BeginVertical();
            }

            while (keepGoing)
            {

                perLine = 0;
                if (horizontal)
                {
                    GUILayout.BeginHorizontal();
                }
                else
                {
                    GUILayout.BeginVertical();
                }
                if (i > 10000)
                {
                    Debug.LogError("Populated list with unmanageable amount of thingies, check to see if you're returning correct values in delegate");
                    return;
                }
                while (keepGoing && (perLine < elementsPerLine || elementsPerLine == 0))
                {
                    perLine++;

                    keepGoing = d(i);
                    i++;
                }
                if (horizontal)
                {
                    GUILayout.EndHorizontal();
                }
                else
                {
                    GUILayout.EndVertical();
                }
            }

            if (!horizontal)
            {
                GUILayout.EndHorizontal();
            }
            else
            {
                GUILayout.EndVertical();
            }
        }
        public delegate bool OnGUICreateControlForListToggle(int currentIndex, ref bool toggleState);
        /// <summary>
        /// Calls d with indices 0, 1, … until it returns false. Each call starts with toggled true
        /// only for the current value. Every index d leaves toggled becomes current, so the highest
        /// such index wins: with current 1 and d setting 3, the result is 3.
        /// </summary>
        public static int OnGUIRadioButton(int currentValue, OnGUICreateControlForListToggle d)
        {
            int i = 0;
            bool keepGoing = true;

            while (keepGoing)
            {

                if (i > 10000)
                {
                    Debug.LogError("Populated list with unmanageable amount of thingies, check to see if you're returning correct values in delegate");
                    break;
                }

                bool toggled = i == currentValue;
                keepGoing = d(i, ref toggled);
                if (toggled)
                {
                    currentValue = i;
                }
                i++;
            }
            return currentValue;
        }
        public delegate Texture2D OnGUICreateControlForListToggleImageAndTooltipDelegate(int currentIndex, out DOnGUIForToolTip tooltipDelegate);
        public delegate void OnGUIClickedOnIndexDelegate(int clickedIndex);
        /// <summary>
        /// Each index asks for a texture and tooltip delegate, and a null texture ends the list.
        /// Unselected buttons are dimmed to 75%. A click calls clickedDelegate and updates the
        /// captured currentIndex, which is the returned value; the return value of OnGUIRadioButton
        /// is not used.
        /// </summary>
        public static int OnGUIRadioButtonImageAndTooltip(int currentIndex, OnGUICreateControlForListToggleImageAndTooltipDelegate listContentsDelegate, OnGUIClickedOnIndexDelegate clickedDelegate = null)
        {
            OnGUIRadioButton(currentIndex,
                             delegate(int currentIndexNew, ref bool toggleState)
                             {
                DOnGUIForToolTip t;
                Texture2D texture = listContentsDelegate(currentIndexNew, out t);
                if (texture)
                {
                    Color prevColor = GUI.color;
                    GUIStyle b = GUI.skin.button;
                    if (!toggleState)
                    {
                        GUI.color = Color.white * 0.75f;
                    }

                    if (GUILayout.Button(new GUIContent(texture, AddTooltip(null, texture.name + currentIndex, t)), b, GUILayout.Width(GUIDefaultButtonSize), GUILayout.Height(GUIDefaultButtonSize)))
                    {
                        if (clickedDelegate != null)
                        {
                            clickedDelegate(currentIndexNew);
                        }
                        currentIndex = currentIndexNew;
                    }
                    GUI.color = prevColor;
                    return true;
                }
                return false;
                             }
            )
            ;
            return currentIndex;
        }

        /// <summary>
        /// Cycles on each click and wraps after the last icon: with three icons, 2 becomes 0.
        /// </summary>
        public static int OnGUIIconCycle(int currentValue, Texture2D[] iconTextures, int size)
        {
            if (GUILayout.Button(iconTextures[currentValue], GUILayout.Width(size), GUILayout.Height(size)))
            {
                currentValue++;
                if (currentValue > iconTextures.Length - 1)
                {
                    currentValue = 0;
                }
            }
            return currentValue;
        }
        /// <summary>
        /// GUIs the progress bar.
        /// </summary>
        /// <param name="normalizedPosition">Normalized position.</param>
        /// <param name="width">Width if you'd like a width set, otherwise, leave 0 to expand width.</param>
        /// <param name="height">Height if you'd like a height set, otherwise, leave 0 to expand height.</param>
        /// <param name="barStyle">Identify the key for a style on GUI.Skin. Uses default if not specified (or null).</param>
        /// <param name="backStyle">Back style.</param>
        /// <param name="barColor">Bar color.</param>
        public static void GUILayoutDrawProgressBar(float normalizedPosition, int width, int height, GUIStyle barStyle, GUIStyle backStyle, Color barColor)
        {

            Color prev = GUI.color;
            if (barStyle == null)
            {
                barStyle = GUI.skin.GetStyle("HorizontalProgressBar");
            }
            if (backStyle == null)
            {
                backStyle = GUI.skin.GetStyle("HorizontalProgressBackground");
            }
            // Pads 22 screen pixels on each side, converted through UIScaler. The background
            // label's rect becomes the full bar.
            GUILayout.BeginHorizontal();
            GUILayout.Space(UIScaler.XFromScreen(22));
            GUILayout.Label(string.Empty, backStyle, (width > 0) ? GUILayout.Width(width) : GUILayout.ExpandWidth(true), (height > 0) ? GUILayout.Height(height) : GUILayout.ExpandHeight(true));
            Rect r = GUILayoutUtility.GetLastRect();
            GUILayout.Space(UIScaler.XFromScreen(22));
            GUILayout.EndHorizontal();

            // The bar is the background rect cut to normalizedPosition of its width from the left,
            // with no clamping. A value of 0 or less draws no bar.
            r.width = r.width * normalizedPosition;

            GUI.color = barColor;

            if (normalizedPosition > 0)
            {
                GUI.Label(r, string.Empty, barStyle);
            }
            GUI.color = prev;
        }
        /// <summary>
        /// Text that does not parse leaves the value unchanged. The field is refilled from value
        /// every frame.
        /// </summary>
        public static float GUILayoutFloatEdit(float value, string description)
        {

            float newValue = 0;
            GUILayout.BeginHorizontal();
            GUILayout.Label(description);
            string strValue = GUILayout.TextField(value.ToString());
            if (!float.TryParse(strValue, out newValue)) newValue = value;
            GUILayout.EndHorizontal();
            return newValue;
        }
        public delegate void GUILayoutAddControls();
        public static void GUILayoutCenterHorizontal(GUILayoutAddControls d)
        {
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            d();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }

        public static void GUILayoutCenterVertical(GUILayoutAddControls d)
        {
            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            d();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
        }
        /// <summary>
        /// Wraps a single delegate for the array overload.
        /// </summary>
        public static void GUILayoutButtonBarGroup(bool startingBorder, bool endingBorder, bool isTop, GUILayoutAddControls d)
        {
            GUILayoutButtonBarGroup(startingBorder, endingBorder, isTop, new GUILayoutAddControls[] { d });
        }
        /// <summary>
        /// Records the last layout rect, GUI colour and matrix for obj, so OnGUIPreTooltip can
        /// highlight that control later. Entries not recorded within the last 2 frames are pruned
        /// first. GUIElementInfo is a class, so changing the fetched entry changes the stored one.
        /// A null obj is ignored.
        /// </summary>
        public static void GUIRecordLastControl(object obj)
        {
            if (obj == null)
            {
                return;
            }
            List<object> removing = new List<object>();


            GUIElementInfo info;
            foreach (object r in GUIElementInfos.Keys)
            {
                if (GUIElementInfos.TryGetValue(r, out info) && Mathf.Abs(Time.frameCount - info.LastFrameCreated) > 2)
                {
                    removing.Add(r);
                }
            }
            foreach (object r in removing)
            {
                GUIElementInfos.Remove(r);
            }
            if (!GUIElementInfos.ContainsKey(obj))
            {
                GUIElementInfos.Add(obj, new GUIElementInfo());
            }
            if (GUIElementInfos.ContainsKey(obj))
            {
                if (GUIElementInfos.TryGetValue(obj, out info))
                {
                    info.Rect = GUILayoutUtility.GetLastRect();
                    info.Color = GUI.color;
                    info.Matrix = GUI.matrix;
                    info.Obj = obj;
                    info.LastFrameCreated = Time.frameCount;
                }
            }
        }
        public static Dictionary<object, GUIElementInfo> GUIElementInfos = new Dictionary<object, GUIElementInfo>();
        public static int GUIDefaultButtonSize = 30;
        /// <summary>
        /// Returns the first custom style whose name starts with the prefix, or defaultStyle if
        /// none does. With no skin or no custom style array it returns a new blank style rather
        /// than defaultStyle.
        /// </summary>
        public static GUIStyle GUIOptionalStyle(string namePrefix, GUIStyle defaultStyle)
        {
            if (GUI.skin && GUI.skin.customStyles != null)
            {
                GUIStyle[] cs = GUI.skin.customStyles;
                foreach (GUIStyle s in cs)
                {
                    if (s == null)
                    {
                        continue;
                    }
                    if (s.name.StartsWith(namePrefix))
                    {
                        return s;
                    }
                }
            }
            else
            {
                return new GUIStyle();
            }
            return defaultStyle;
        }
        /// <summary>
        /// Snapshot of a control's rect, colour and matrix, so a highlight can be redrawn over it
        /// later under the same GUI state.
        /// </summary>
        public class GUIElementInfo
        {
            public object Obj;
            public Rect Rect;
            public Color Color;
            public Matrix4x4 Matrix;
            public int HighlightFrame;
            public int LastFrameCreated;

            public  bool IsHighlighted
            {
                get
                {
                    // True on the frame the highlight was requested and the frames next to it,
                    // since the gap must be under 2.
                    return Mathf.Abs(Time.frameCount - HighlightFrame) < 2;
                }
            }

            public bool IsValidToDraw
            {
                get
                {
                    // True when the control was recorded on this frame or the previous one.
                    if (Time.frameCount - LastFrameCreated < 2)
                    {
                        return true;
                    }
                    return false;
                }
            }
            public delegate void DOnGUI();
            /// <summary>
            /// Applies the recorded colour and matrix around d, then restores the previous ones.
            /// </summary>
            public void Run(DOnGUI d)
            {
                Color prevColor = GUI.color;
                Matrix4x4 prevMatrix = GUI.matrix;
                GUI.color = Color;
                GUI.matrix = Matrix;
                d();
                GUI.color = prevColor;
                GUI.matrix = prevMatrix;
            }
            public void Draw(GUIStyle s, Color colorMult)
            {
                Run(delegate
                    {
                    GUI.color *= colorMult;
                    GUI.Label(Rect, string.Empty, s);
                    }
                    );
            }
        }
        /// <summary>
        /// Draws a pulsing box over every highlighted control. The alpha factor 0.5 + 0.8·sin(2.7t)
        /// swings between -0.3 and 1.3 times the style's text alpha.
        /// </summary>
        internal static void OnGUIPreTooltip()
        {
            foreach (GUIElementInfo i in GUIElementInfos.Values)
            {
                if (i.IsHighlighted)
                {
                    GUIStyle s = GUIOptionalStyle("Highlight", GUI.skin.box);

                    Color mult = s.normal.textColor;
                    mult.a *= 0.5f + (Mathf.Sin(Time.realtimeSinceStartup * 2.7f)) * 0.8f;
                    i.Draw(s, mult);
                }
            }
        }
        /// <summary>
        /// Only controls recorded within the last frame can be highlighted; others are ignored.
        /// </summary>
        public static void GUIHighlightIfRecorded(object obj)
        {
            if (GUIElementInfos.ContainsKey(obj))
            {
                GUIElementInfo info = GUIElementInfos[obj];
                if (info.IsValidToDraw)
                {
                    info.HighlightFrame = Time.frameCount;
                }
            }
        }
        /// <summary>
        /// RGB is replaced and alpha multiplied with the current alpha. The previous colour is
        /// restored after d.
        /// </summary>
        public static void GUIColorize(Color color, GUILayoutAddControls d)
        {
            Color prevColor = GUI.color;
            GUI.color = new Color(color.r, color.g, color.b, prevColor.a * color.a);
            d();
            GUI.color = prevColor;
        }
        public static void GUISkin(GUISkin val, GUILayoutAddControls d)
        {
            GUISkin prevSkin = GUI.skin;
            GUI.skin = val;
            d();
            GUI.skin = prevSkin;
        }
        /// <summary>
        /// Changes the font on the current skin object itself while d runs, then puts the old font
        /// back.
        /// </summary>
        public static void GUIColorAndFontChange(Color color, Font font, GUILayoutAddControls d)
        {
            Color prevColor = GUI.color;
            Font prevFont = GUI.skin.font;
            GUI.color = new Color(color.r, color.g, color.b, prevColor.a * color.a);
            GUI.skin.font = font;
            d();
            GUI.color = prevColor;
            GUI.skin.font = prevFont;

        }
        public static Vector3 Rotate(Vector3 vector, Vector3 axis, float angle)
        {
            // Takes the angle in radians and converts it for AngleAxis, which expects degrees. π/2
            // about Y turns (1, 0, 0) into (0, 0, -1).
            Quaternion rot = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);
            return rot * vector;
        }
        public static Vector3 RotateX(Vector3 vector, float angle)
        {
            return Rotate(vector, new Vector3(1, 0, 0), angle);
        }
        public static Vector3 RotateY(Vector3 vector, float angle)
        {
            return Rotate(vector, new Vector3(0, 1, 0), angle);
        }
        /// <summary>
        /// Rotate a vector about its Z-axis
        /// </summary>
        /// <param name="vector">Source vector that will be rotated</param>
        /// <param name="angle">The angle (in radians) that we are rotating the vector through</param>
        /// <returns>A vector</returns>
        public static Vector3 RotateZ(Vector3 vector, float angle)
        {
            return Rotate(vector, new Vector3(0, 0, 1), angle);
        }
        /// <summary>
        /// Scale a game object by multiplying its local scale by a passed vector
        /// </summary>
        /// <param name="o">The game object to be scaled.</param>
        /// <param name="multiplier">Growth.</param>
        public static GameObject Scale(GameObject o, Vector3 multiplier)
        {
            o.transform.localScale = Multiply(o.transform.localScale, multiplier);
            return o;
        }
		/// <summary>
		/// Multiply two vectors together
		/// </summary>
		/// <param name="v1">vector 1</param>
		/// <param name="v2">vector 2</param>
		/// <returns>V1 * V2</returns>
		public static Vector3 Multiply(Vector3 v1, Vector3 v2)
        {
            return new Vector3(v1.x * v2.x, v1.y * v2.y, v1.z * v2.z);
        }
        /// <summary>
        /// Divide one vector by another
        /// </summary>
        /// <param name="v1">vector 1</param>
        /// <param name="v2">vector 2</param>
        /// <returns>A vector representing the quotient</returns>
        public static Vector3 Divide(Vector3 v1, Vector3 v2)
        {
            // Zero components in v2 give infinity or NaN, following float division.
            return new Vector3(v1.x / v2.x, v1.y / v2.y, v1.z / v2.z);
        }
        /// <summary>
        /// Return the distance between two vectors
        /// </summary>
        /// <param name="v1">vector 1</param>
        /// <param name="v2">vector 2</param>
        /// <returns>The distance</returns>
        public static float Distance(Vector3 v1, Vector3 v2)
        {
            return (v2 - v1).magnitude;
        }

        public static void GUILayoutLabel(string text, Color color)
        {

            GUIColorize(color, delegate(){GUILayout.Label(text);
            });
        }
        public static void GUILayoutLabel(string text, Color color, int size)
        {

            GUIColorize(color, delegate(){GUILayout.Label(text, Sized(size, GUI.skin.label));
            });
        }

        /// <summary>
        /// Builds a bar from skin styles named "Top" or "Bottom" plus "Border", "GroupBegin" and
        /// "GroupEnd", drawn as buttons whose clicks are ignored. With two groups and both borders
        /// the order is Border, Begin, d0, End, Border, Begin, d1, End, Border. The flexible space
        /// pushes the bar to the top or bottom.
        /// </summary>
        public static void GUILayoutButtonBarGroup(bool startingBorder, bool endingBorder, bool isTop, GUILayoutAddControls[] d)
        {
            string topBottomPrefix = isTop ? "Top" : "Bottom";
            GUILayout.BeginVertical();
            if (!isTop)
            {
                GUILayout.FlexibleSpace();
            }
            GUILayout.BeginHorizontal();
            if (startingBorder)
            {
                GUILayout.Button(string.Empty, GUI.skin.GetStyle(topBottomPrefix + "Border"), GUILayout.ExpandWidth(true));
                GUILayout.Button(string.Empty, GUI.skin.GetStyle(topBottomPrefix + "GroupBegin"));
            }


            for (int i = 0; i < d.Length; i++)
            {

                if (i > 0)
                {
                    GUILayout.Button(string.Empty, GUI.skin.GetStyle(topBottomPrefix + "GroupBegin"));
                }


                d[i]();


                if (i < d.Length - 1)
                {
                    GUILayout.Button(string.Empty, GUI.skin.GetStyle(topBottomPrefix + "GroupEnd"));
                    GUILayout.Button(string.Empty, GUI.skin.GetStyle(topBottomPrefix + "Border"), GUILayout.ExpandWidth(true));
                }
            }


            if (endingBorder)
            {
                GUILayout.Button(string.Empty, GUI.skin.GetStyle(topBottomPrefix + "GroupEnd"));
                GUILayout.Button(string.Empty, GUI.skin.GetStyle(topBottomPrefix + "Border"), GUILayout.ExpandWidth(true));
            }
            GUILayout.EndHorizontal();
            if (isTop)
            {
                GUILayout.FlexibleSpace();
            }
            GUILayout.EndVertical();
        }
        public static void GUILayoutCenterHorizontal(string text)
        {
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.Label(text);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        /// <summary>
        /// Rounds half up for positive values: 0.456 gives 46. Negative values truncate toward zero
        /// after the +0.5, so -0.456 gives -45.
        /// </summary>
        internal static int MultiplierToIntPercentage(float val)
        {
            return (int)(val * 100 + 0.5f);
        }
        /// <summary>
        /// Expresses the part above 1: 1.25 gives 25, and 0.9 gives -9.
        /// </summary>
        internal static int MultiplierToIntBoostPercentage(float val)
        {
            return MultiplierToIntPercentage(val - 1);
        }
        /// <summary>
        /// Truncates to a multiple of a step from the ladder 1, 5, 10, 25, 50. It moves up the
        /// ladder while more than 10 × granularityMultiplier steps remain, or while the next step
        /// leaves a smaller remainder. Past 50 it recurses on input/10 and multiplies back by 10.
        /// With multiplier 1, 47 gives 45 and 1234 gives 1000 (123 gives 100, times 10).
        /// </summary>
        public static int Beautify(int input, float granularityMultiplier)
        {

            float number = input;
            for (int v = 1, secondaryV = 1; v < 100; number = ((int)(((float)input) / ((float)v))) * v)
            {
                if (number / v / granularityMultiplier > 10 || (Mathf.Abs(input - (input / secondaryV) * secondaryV) < Mathf.Abs(input - (input / v) * v)))
                {
                    if (v == 50)
                    {
                        return Beautify(input / 10, granularityMultiplier) * 10;
                    }
                    if (v == 25)
                    {
                        v = 50; secondaryV = 100;
                    }
                    if (v == 10)
                    {
                        v = 25; secondaryV = 50;
                    }
                    if (v == 5)
                    {
                        v = 10; secondaryV = 25;
                    }
                    if (v == 1)
                    {
                        v = 5; secondaryV = 10;
                    }
                }
                else
                {

                    break;
                }
            }

            return (int)(number + 0.5f);
        }
        /// <summary>
        /// Same scheme with the ladder 1, 5, 10, 15, 30, recursing on input/60 and multiplying back
        /// by 60. With multiplier 1, 47 gives 45 and 200 gives 180.
        /// </summary>
        public static int BeautifyForTime(int input, float granularityMultiplier)
        {

            float number = input;
            for (int v = 1, secondaryV = 1; v < 100; number = ((int)(((float)input) / ((float)v))) * v)
            {
                if (number / v / granularityMultiplier > 10 || (Mathf.Abs(input - (input / secondaryV) * secondaryV) < Mathf.Abs(input - (input / v) * v)))
                {
                    if (v == 30)
                    {
                        return BeautifyForTime(input / 60, granularityMultiplier) * 60;
                    }
                    if (v == 15)
                    {
                        v = 30; secondaryV = 60;
                    }
                    if (v == 10)
                    {
                        v = 15; secondaryV = 30;
                    }
                    if (v == 5)
                    {
                        v = 10; secondaryV = 15;
                    }
                    if (v == 1)
                    {
                        v = 5; secondaryV = 10;
                    }
                }
                else
                {

                    break;
                }
            }

            return (int)(number + 0.5f);
        }

        public static string FormatForTimeRemaining(TimeSpan d)
        {

            // Days and then hours are reported as coarse text; only spans under an hour reach the
            // clock format.
            if (d.Days >= 1)
            {
                if (d.Days >= 2)
                {
                    return "More than " + d.Days + " Days";
                }
                else
                {
                    return "More than a Day";
                }

            }
            else if (d.Hours >= 1)
            {
                if (d.Hours >= 2)
                {
                    return "More than " + d.Hours + " Hours";
                }
                else
                {
                    // Exactly one hour spells out minutes above 1: 1 h 25 m gives "1 Hour, 25
                    // Minutes".
                    return "1 Hour, " + (d.Minutes > 1 ? d.Minutes + " Minutes" : "1 Minute");
                }


            }
            // Only minutes and seconds remain here, so a DateTime built from the ticks formats
            // them: 90 seconds gives "01:30".
            DateTime dateTime = new DateTime(d.Ticks);
            return dateTime.ToString("mm:ss");
        }
        public static string FormatForTime(float timeInSeconds)
        {
            return FormatForTime(timeInSeconds, true);
        }
        /// <summary>
        /// Whole seconds take two digits and milliseconds are added only when non-zero. For
        /// example, 75.25 gives "1:15.250" and 5 gives "05".
        /// </summary>
        public static string FormatForTime(float timeInSeconds, bool displayMilliseconds)
        {
            string s = string.Empty;
            float t = timeInSeconds;
            // Minutes are not padded or split into hours: 605 gives "10:05" and 3700 gives
            // "61:40".
            int minutes = (int)(t / 60);
            float seconds = t - minutes * 60;
            if (minutes > 0)
            {
                s += minutes + ":";
            }

            s += ((int)seconds).ToString("00");

            if (displayMilliseconds)
            {
                int milliseconds = (int)(timeInSeconds * 1000);
                milliseconds -= (milliseconds / 1000) * 1000;

                if (milliseconds != 0)
                {
                    s += ".";
                    s += milliseconds.ToString("000");
                }
            }

            return s;
        }
        /// <summary>
        /// Zero is handled separately because the '#' placeholders print nothing for 0. Otherwise
        /// digits are grouped with the culture's separator, as in "1,234,567".
        /// </summary>
        public static string FormatForScore(int value)
        {
            if (value == 0)
            {
                return "0";
            }
            return string.Format("{0:###,###,###,###,###,###,###,###}", value);
        }
        /// <summary>
        /// Rounds half up before formatting: 12.5 gives 13.
        /// </summary>
        public static string FormatForScore(float value)
        {
            return FormatForScore((int)(value + 0.5f));
        }
        /// <summary>
        /// Compresses a string using bzip2
        /// </summary>
        /// <param name="sBuffer">The string to compress</param>
        /// <returns>A base64 encoded string containing the compressed data</returns>
        public static string ZipString(string sBuffer)
        {
            MemoryStream ms = null;
            BZip2OutputStream zipStream = null;
            string str;
            using (ms = new MemoryStream())
            {
                // The output is base64 of a 4-byte length written by BinaryWriter, followed by the
                // bzip2 stream in the same MemoryStream. Encoding.ASCII turns non-ASCII characters
                // into '?'. Compress only passes base64 text, which is ASCII.
                int length = sBuffer.Length;
                using (BinaryWriter sw = new BinaryWriter(ms, Encoding.ASCII))
                {
                    // write uncompressed length to stream so we know the decompressed length later.
                    sw.Write(length);
                    zipStream = new BZip2OutputStream(ms);
                    zipStream.Write(Encoding.ASCII.GetBytes(sBuffer), 0, sBuffer.Length);
                    zipStream.Close();
                    str = Convert.ToBase64String(ms.ToArray());
                    ms.Close();
                    sw.Close();
                }
            }
            return str;
        }
        /// <summary>
        /// Decompresses a string using bzip2
        /// </summary>
        /// <param name="compbytes">The compressed bytes, held as a base64 string.</param>
        /// <returns>The expanded string</returns>
        public static string UnzipString(string compbytes)
        {
            string retsBuffer;
            MemoryStream ms = null;
            BZip2InputStream inputStream = null;
            using (ms = new MemoryStream(Convert.FromBase64String(compbytes)))
            {
                // Reads the 4-byte length that ZipString wrote, then decompresses that many bytes
                // from the rest of the stream as ASCII.
                using (BinaryReader sr = new BinaryReader(ms, Encoding.ASCII))
                {
                    // get the original string length which was saved in the first 4 bytes. 
                    int length = sr.ReadInt32();
                    inputStream = new BZip2InputStream(ms);
                    byte[] buffer = new byte[length];
                    inputStream.Read(buffer, 0, buffer.Length);
                    inputStream.Close();
                    ms.Close();			//Close these out because of the using statement above
                    retsBuffer = Encoding.ASCII.GetString(buffer);
                    sr.Close();
                }
            }
            return retsBuffer;
        }
        /// <summary>
        /// Serializes with XmlSerializer for the object's runtime type. On any exception, such as a
        /// type XmlSerializer cannot handle, it logs a warning and returns null.
        /// </summary>
        public static string SerializeToString(object objectToSerialize)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(objectToSerialize.GetType());
                StringWriter stringWriter = new StringWriter();

                xmlSerializer.Serialize(stringWriter, objectToSerialize);

                return stringWriter.ToString();

            }
            catch (Exception e)
            {
                Debug.LogWarning("SerializeToString exception " + e);
            }
            return null;
        }
        private static object DeserializeFromString(string serializedObjectString, Type type)
        {
            Debug.Log("Starting Deserialize from " + serializedObjectString);
            XmlSerializer xmlSerializer = new XmlSerializer(type);
            StringReader stringReader = new StringReader(serializedObjectString);

            // Input containing a DTD makes the reader throw, and no external resources are
            // resolved. The XML root must match the given type.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ProhibitDtd = true;
            settings.XmlResolver = null;
            object o = xmlSerializer.Deserialize(XmlReader.Create(stringReader, settings));
            Debug.Log("Deserialized " + o.ToString());
            return o;

        }
        public static T DeserializeFromString<T>(string serializedObjectString)
        {
            return (T)DeserializeFromString(serializedObjectString, typeof(T));
        }
        /// <summary>
        /// Prepare an object to be stored compressed as string from a reversable function
        /// </summary>
        /// <param name="serializedObject">Object to be reversably stored in a string</param>
        /// <returns>UnpackedFromStringStorge(returnValue)</returns>
        public static string PackForStringStorage(object serializedObject)
        {
            return PackForStringStorage(serializedObject, false);
        }
        /// <summary>
        /// Prepare an object to be stored compressed as string from a reversable function
        /// </summary>
        /// <param name="serializedObject">Object to be reversably stored in a string</param>
        /// <returns>UnpackedFromStringStorge(returnValue)</returns>
        public static string PackForStringStorageDynamicClass(object serializedObject)
        {
            return PackForStringStorage(serializedObject, true);
        }

        /// <summary>
        /// Stored format: base64 of [compression mode byte][payload]. The payload is the optional
        /// type name followed directly by the XML, as UTF-8.
        /// </summary>
        private static string PackForStringStorage(object serializedObject, bool dynamicUnpackType)
        {
            string input = string.Empty;
            if (dynamicUnpackType)
            {
                // Type.ToString gives the namespace-qualified name without the assembly, and
                // Type.GetType on unpacking resolves such names only in the calling assembly or
                // mscorlib.
                input += serializedObject.GetType().ToString();
            }
            input += SerializeToString(serializedObject);

            // The UTF-8 bytes go through Compress with BZip, which puts the mode byte in front.
            // The result is then base64-encoded once more for storage.
            byte[] result = CompressFromString(input, ECompressionMode.BZip);

            Debug.Log("Compressed string data size=" + result.Length);

            return System.Convert.ToBase64String(result);
        }


        public static object UnpackFromStringStorageDynamicClass(string storedSerializedObject)
        {
            return UnpackFromStringStorage(storedSerializedObject, true, null);
        }
        /// <summary>
        /// Reverses PackForStringStorage: base64 decode, Decompress according to the mode byte,
        /// then UTF-8 decode. In dynamic mode the type name is everything before the first '&lt;',
        /// which starts the XML; "MyNs.Score&lt;?xml …" gives "MyNs.Score".
        /// </summary>
        private static object UnpackFromStringStorage(string storedSerializedObject, bool dynamicType, Type type)
        {
            byte[] data = System.Convert.FromBase64String(storedSerializedObject);


            string decompressedString = DecompressToString(data);

            if (dynamicType)
            {
                string typeName = decompressedString.Substring(0, decompressedString.IndexOf('<'));
                Debug.Log("typeName=" + typeName);

                type = Type.GetType(typeName);

                decompressedString = decompressedString.Substring(typeName.Length);
            }

            Debug.Log("Deserializing from " + decompressedString);
            return DeserializeFromString(decompressedString, type);
        }
        public static T UnpackFromStringStorage<T>(string storedSerializedObject)
        {
            return (T)UnpackFromStringStorage(storedSerializedObject, false, typeof(T));
        }

        /// <summary>
        /// Null and empty both give 0; any other text Int32.Parse rejects throws. ParseLong and
        /// ParseFloat follow the same rule.
        /// </summary>
        public static int ParseInt(string s)
        {
            if (s == null)
            {
                return 0;
            }
            if (s.Length == 0)
            {
                return 0;
            }
            return Int32.Parse(s);
        }
        public static long ParseLong(string s)
        {
            if (s == null)
            {
                return 0;
            }
            if (s.Length == 0)
            {
                return 0;
            }
            return Int64.Parse(s);
        }
        public static float ParseFloat(string s)
        {
            if (s == null)
            {
                return 0;
            }
            if (s.Length == 0)
            {
                return 0;
            }
            return Single.Parse(s);
        }
        /// <summary>
        /// Each member's numeric value (0, 1, 2) is stored as the first byte of compressed arrays,
        /// so renumbering members changes how stored data decodes.
        /// </summary>
        public enum ECompressionMode
        {
            NoCompression,
            BZip,
            GZip_NotYetImplimented,
        }

        /// <summary>
        /// Determines whether the specified a1 and a2 are equal.
        /// </summary>
        /// <returns><c>true</c> if the specified a1 are equal; otherwise, <c>false</c>.</returns>
        /// <param name="a1">The first array.</param>
        /// <param name="a2">The second array.</param>
        public static bool IsEqual<T>(T[] a1, T[] a2)
        {
            if (a1 == null || a2 == null)
            {
                return false;
            }
            if (a1.Length != a2.Length) { return false; }
            for (int i = 0; i < a1.Length; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(a1[i], a2[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified s1 and s2 are equal.
        /// </summary>
        /// <returns><c>true</c> if the specified s1 is equal to s2; otherwise, <c>false</c>.</returns>
        /// <param name="s1">The first <see cref="System.String"/> to compare.</param>
        /// <param name="s2">The second <see cref="System.String"/> to compare.</param>
        public static bool IsEqual(string s1, string s2)
        {
            if (s1 == null)
            {
                if (s2 == null || s2.Length == 0)
                {
                    return true;
                }
            }
            else if (s1.Length > 0)
            {
                if (s2 == null)
                {
                    return false;
                }
                if (s1.Equals(s2))
                {
                    return true;
                }
            }
            else
            {
                if (s2 == null)
                {
                    return true;
                }
                return s1.Equals(s2);
            }
            return false;
        }

        /// <summary>
        /// Add a byte to the length of an array to keep track of the compression mode for later decompression.
        /// </summary>
        /// <param name="bytes">Bytes to manipulate.</param>
        /// <param name="compressionMode">Compression mode to prepend to bytes</param>
        private static void AddCompressionMode(ref byte[] bytes, ECompressionMode compressionMode)
        {
            //prepend the compression mode we used
            byte[] modifiedData = new byte[bytes.Length + 1];

            // Shifts the data one place to the right: {7, 8} tagged with BZip becomes {1, 7, 8}.
            Array.Copy(bytes, 0, modifiedData, 1, bytes.Length);
            bytes = modifiedData;
            bytes[0] = (byte)compressionMode;

        }
        /// <summary>
        /// Extracts the compression mode prepended to the array.
        /// </summary>
        /// <returns>The compression mode.</returns>
        /// <param name="bytes">Bytes.</param>
        private static ECompressionMode ExtractCompressionMode(ref byte[] bytes)
        {
            // Inverse of AddCompressionMode: {1, 7, 8} gives BZip and {7, 8}. Decompress checks
            // the length before calling it.
            ECompressionMode retVal = ((ECompressionMode)bytes[0]);
            byte[] modifiedData = new byte[bytes.Length - 1];
            Array.Copy(bytes, 1, modifiedData, 0, bytes.Length - 1);
            bytes = modifiedData;
            return retVal;
        }
        /// <summary>
        /// Compresses the byte with the given compression mode and prepends a byte to the return value to record the compression mode used for decompression later.
        /// </summary>
        /// <returns>The compression mode appended at the beginning of the compressed bytes.</returns>
        /// <param name="bytesIn">Byte array to compress</param>
        public static byte[] Compress(byte[] bytesIn, ECompressionMode compressionMode)
        {
            byte[] compressedBytes = null;
            try
            {
                // The BZip path turns the bytes into base64 text, runs ZipString on it, and
                // decodes the result, so the payload is a 4-byte length plus bzip2 of that base64
                // text. NoCompression has no case, so it ends up in the fallback copy below, as do
                // failures.
                switch (compressionMode)
                {
                    case ECompressionMode.BZip:
                        compressedBytes = System.Convert.FromBase64String(ZipString(System.Convert.ToBase64String(bytesIn)));
                        break;
                    case ECompressionMode.GZip_NotYetImplimented:
                        MemoryStream output = new MemoryStream();
                        using (GZipStream gZipStream = new GZipStream(output, CompressionMode.Compress))
                        {
                            gZipStream.Write(bytesIn, 0, bytesIn.Length);	
                            Debug.Log("GZip Compressed " + bytesIn.Length + " to " + output);
                        }

                        output.Position = 0;
                        compressedBytes = new byte[output.Length];
                        output.Read(compressedBytes, 0, compressedBytes.Length);
                        break;
                }
                if (compressedBytes != null)
                {
                    AddCompressionMode(ref compressedBytes, compressionMode);
                    return compressedBytes;
                }

            }
            catch (Exception epp)
            {
                Debug.LogWarning("Compression failed, falling back to uncompressed.\n\n" + epp);
            }
            // Fallback: an untouched copy tagged NoCompression (0), so Decompress can still read
            // it back.
            compressedBytes = (byte[])bytesIn.Clone();
            AddCompressionMode(ref compressedBytes, ECompressionMode.NoCompression);
            return compressedBytes;
        }
        /// <summary>
        /// Decompress from an array that was compressed using the Compress byte[] method. 
        /// </summary>
        /// <param name="bytesIn">Byte array that was built using compressed by above method</param>
        /// <returns></returns>
        public static byte[] Decompress(byte[] bytesIn)
        {
            // One byte or less yields null, because a lone byte is only the mode tag. An empty
            // input that was packed uncompressed therefore comes back as null. An unknown mode
            // byte also yields null.
            if (bytesIn == null || bytesIn.Length <= 1)
            {
                return null;
            }
            byte[] dbytes = null;
            ECompressionMode createdWithMode = ExtractCompressionMode(ref bytesIn);
            switch (createdWithMode)
            {
                case ECompressionMode.BZip:
                    // Mirrors the BZip path in Compress: re-encode as base64, UnzipString, then
                    // decode the base64 text it returns.
                    dbytes = System.Convert.FromBase64String(UnzipString(System.Convert.ToBase64String(bytesIn)));
                    break;
                case ECompressionMode.GZip_NotYetImplimented:


                    MemoryStream input = new MemoryStream(bytesIn);
                    MemoryStream output = new MemoryStream();

                    using (GZipStream gZipStream = new GZipStream(input, CompressionMode.Decompress))
                    {

                        dbytes = new byte[gZipStream.Length];
                        gZipStream.Read(dbytes, 0, dbytes.Length);

                    }
                    break;
                case ECompressionMode.NoCompression:
                    dbytes = bytesIn;
                    break;
            }
            return dbytes;
        }
        /// <summary>
        /// Compresses the string to bytes using the given compression mode and then compresses those bytes.
        /// </summary>
        /// <returns>The from string.</returns>
        /// <param name="stringIn">String in.</param>
        public static byte[] CompressFromString(string stringIn, ECompressionMode compressionMode)
        {
            return Compress(Encoding.UTF8.GetBytes(stringIn), compressionMode);
        }
        /// <summary>
        /// Decompress and string that was compressed typically with compress from string.
        /// </summary>
        /// <returns>The to string.</returns>
        /// <param name="data">Data.</param>
        public static string DecompressToString(byte[] data)
        {
            return Encoding.UTF8.GetString(Decompress(data));
        }
        /// <summary>
        /// Shrink a rect (and return the other copy of it) by the given amount while maintaning center.
        /// </summary>
        /// <returns>The shrunk rect.</returns>
        /// <param name="r">The rect.</param>
        /// <param name="x">The x amount to remove from each side</param>
        /// <param name="y">The y amount to remove from each side</param>
        public static Rect Shrink(Rect r, int x, int y)
        {
            // Shrinks evenly on both sides: Rect(0, 0, 100, 50) with 10 and 5 becomes (10, 5, 80,
            // 40). Negative amounts grow the rect.
            Rect ret = r;
            ret.x += x;
            ret.width -= x * 2;
            ret.y += y;
            ret.height -= y * 2;
            return ret;
        }
        public static Rect Shrink(Rect r, int both)
        {
            return Shrink(r, both, both);
        }
        internal static bool _DebbuggingForceOn = false;
        /// <summary>
        /// The setter can only switch debugging on; assigning false leaves it unchanged for the
        /// rest of the session.
        /// </summary>
        internal static bool DebuggingActive
        {
            get
            {
                if (_DebbuggingForceOn)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    _DebbuggingForceOn = true;
                }
            }
        }
        /// <summary>
        /// Sort a list of raycast hits by distance.
        /// </summary>
        /// <param name="a">List of RaycastHits</param>
        /// <param name="position">The position to sort by distance from.</param>
        public static void SortByDistance(RaycastHit[] a, Vector3 position)
        {
            // Sorts in place by squared distance from position, which keeps the same order as true
            // distance without square roots. RaycastHit.distance is not used.
            Array.Sort(a, delegate(RaycastHit h1, RaycastHit h2)
            {
                float distance1 = (h1.point - position).sqrMagnitude;
                float distance2 = (h2.point - position).sqrMagnitude;
                return distance1.CompareTo(distance2);
            }
                       );
        }

        internal delegate void OnObjectDelegate(GameObject o);
        /// <summary>
        /// Visits every object that ListChildren returns with true, and then o itself last. A null
        /// or destroyed o logs a warning and visits nothing.
        /// </summary>
        internal static void OnBranchGO(GameObject o, OnObjectDelegate d)
        {
            if (!o)
            {
                Debug.LogWarning("NULL sent to OnBranch");
                return;
            }
            List<GameObject> children = AdvancedMonoBehavior.ListChildren(o, true);
            children.Add(o);

            foreach (GameObject child in children)
            {
                d(child);
            }
        }
        internal delegate void OnComponentDelegate<T>(T o) where T:Component;
        /// <summary>
        /// Same traversal as OnBranchGO, visiting every component of type T, but without the null
        /// check.
        /// </summary>
        internal static void OnBranch<T>(GameObject o, OnComponentDelegate<T> d) where T : Component
        {
            List<GameObject> children = AdvancedMonoBehavior.ListChildren(o, true);
            children.Add(o);

            foreach (GameObject child in children)
            {
                foreach (T component in child.GetComponents<T>())
                {
                    d(component);
                }

            }
        }
        /// <summary>
        /// o is placed last in the returned list.
        /// </summary>
        public static List<GameObject> Branch(GameObject o)
        {
            List<GameObject> children = AdvancedMonoBehavior.ListChildren(o, true);
            children.Add(o);
            return children;
        }
        /// <summary>
        /// Same as Branch but passes false to ListChildren.
        /// </summary>
        public static List<GameObject> Children(GameObject o)
        {
            List<GameObject> children = AdvancedMonoBehavior.ListChildren(o, false);
            children.Add(o);
            return children;
        }
        /// <summary>
        /// Searches the branch under o's parent, including o's own subtree, for names starting with
        /// name. o is reparented to each match in turn, so the last one visited wins. The list is
        /// built before the loop, so reparenting does not change what is visited. o must have a
        /// parent.
        /// </summary>
        internal static void MoveToAnchor(GameObject o, GameObject originalPrefab, string name)
        {

            OnBranchGO(o.transform.parent.gameObject, delegate(GameObject v)
            {
                if (v.name.StartsWith(name))
                {
                    o.transform.parent = v.transform;
                    if (originalPrefab)
                    {

                        o.transform.localPosition = originalPrefab.transform.localPosition;
                        o.transform.localRotation = originalPrefab.transform.localRotation;
                        o.transform.localScale = originalPrefab.transform.localScale;
                    }
                }
            }
            );
        }
        internal delegate void OnMaterialDelegate(Material o);
        /// <summary>
        /// Renderer.materials gives per-renderer instances, so changes stay on these objects.
        /// OnBranchSharedMaterials edits the shared assets instead, which affects every renderer
        /// that uses them.
        /// </summary>
        internal static void OnBranchMaterials(GameObject o, OnMaterialDelegate d)
        {
            OnBranchGO(o, delegate(GameObject obj)
                       {
                Renderer[] renderers = obj.GetComponents<Renderer>();

                foreach (Renderer r in renderers)
                {
                    foreach (Material m in r.materials)
                    {
                        d(m);
                    }
                }
            }
                       );
        }
        internal static void OnBranchSharedMaterials(GameObject o, OnMaterialDelegate d)
        {
            OnBranchGO(o, delegate(GameObject obj)
                       {
                Renderer[] renderers = obj.GetComponents<Renderer>();

                foreach (Renderer r in renderers)
                {
                    foreach (Material m in r.sharedMaterials)
                    {
                        d(m);
                    }
                }
            }
                       );
        }
        public static void SetParticleEmmision(GameObject o, bool on)
        {

            // Sets emit on every active legacy ParticleEmitter on o and its children;
            // GetComponentsInChildren skips inactive objects by default.
            ParticleEmitter[] systems = o.GetComponentsInChildren<ParticleEmitter>();

            foreach (ParticleEmitter p in systems)
            {
                p.emit = on;
            }


            if (o.particleEmitter != null)
            {
                o.particleEmitter.emit = on;
            }
        }
        /// <summary>
        /// Destroys any physics components for this object and its descendants
        /// </summary>
        /// <param name="o">Game object</param>
        public static void DestroyPhysics(GameObject o)
        {
            // Removes PhysicsMover, then Rigidbody, then Collider across the branch. Destroy is
            // deferred, so the components remain until the end of the frame.
            OnBranch<PhysicsMover>(o, delegate(PhysicsMover r)
                                   {
                UnityEngine.Object.Destroy(r);
            }
                                   );
            OnBranch<Rigidbody>(o, delegate(Rigidbody r)
                                {
                UnityEngine.Object.Destroy(r);
            }
                                );
            OnBranch<Collider>(o, delegate(Collider r)
                               {
                UnityEngine.Object.Destroy(r);

            }
                               );
        }

        /// <summary>
        /// Disables any visual components for this object and its descendants
        /// </summary>
        /// <param name="o">Game object</param>
        public static void DisableAllVisuals(GameObject o)
        {
            // Calls Game.DisableEffects, then destroys every Renderer in the branch rather than
            // disabling it.
            Game.DisableEffects(o);


            OnBranch<Renderer>(o, delegate(Renderer r)
                               {
                UnityEngine.Object.Destroy(r);

            }
                               );
                            }
        
        /// <summary>
        /// Disables any visual effects and destroy in seconds.
        /// </summary>
        public static void DisableEffectsAndDestroyInSeconds(GameObject gameObject, float time)
        {
            // Removes only the root's Rigidbody, calls Game.DisableEffects, and schedules the
            // object's destruction after time seconds.
            if (gameObject.rigidbody)
            {
                UnityEngine.Object.Destroy(gameObject.rigidbody);        
            }



            Game.DisableEffects(gameObject);


            UnityEngine.Object.Destroy(gameObject, time);
        }
        /// <summary>
        /// Sets up the size and energy of a particle based on the emmitter settings at constant.
        /// </summary>
        /// <param name="p">The particle</param>
        /// <param name="e">The particle emitter whose parameters will be used</param>
        public static void SetupParticle(ref Particle p, ParticleEmitter e)
        {
            // Picks a random size and energy when each range is proper; otherwise uses the larger
            // bound. minSize 1 with maxSize 0.5 gives 1.
            if (e.maxSize > e.minSize)
            {
                p.size = UnityEngine.Random.RandomRange(e.minSize, e.maxSize);
            }
            else
            {
                p.size = Mathf.Max(e.minSize, e.maxSize);
            }
            if (e.maxEnergy > e.minEnergy)
            {
                p.energy = UnityEngine.Random.RandomRange(e.minEnergy, e.maxEnergy);
            }
            else
            {
                p.energy = Mathf.Max(e.minEnergy, e.maxEnergy);
            }
            p.color = Color.white;
        }

        /// <summary>
        /// FindObjectsOfType returns only active objects, so inactive ones get no message. Missing
        /// receivers are not an error.
        /// </summary>
        public static void BroadcastMessageToAll(string name, object obj)
        {

            foreach (GameObject o in GameObject.FindObjectsOfType(typeof(GameObject)))
            {
                o.SendMessage(name, obj, SendMessageOptions.DontRequireReceiver);
            }
        }
        public static void Broadcast(string name, object obj, List<GameObject> objectsToSendTo)
        {

            foreach (GameObject o in objectsToSendTo)
            {
                o.SendMessage(name, obj, SendMessageOptions.DontRequireReceiver);
            }
        }
        /// <summary>
        /// Takes the rounded desired amount out of value. Under 0.5 gives 0. With value 7.3,
        /// desiring 3.6 returns 4 and leaves 3.3, while desiring 9 returns 7 and leaves 0. Because
        /// a rounded amount is subtracted, 3.7 with 3.6 desired leaves -0.3.
        /// </summary>
        public static int Pop(ref float value, float desiredAmount)
        {
            if (desiredAmount < 0.5f)
            {
                return 0;
            }
            int returnValue = 0;
            if (desiredAmount > value)
            {
                returnValue = (int)(value + 0.5f);
                value = 0;
            }
            else
            {
                returnValue = (int)(desiredAmount + 0.5f);
                value = value - returnValue;
            }


            return returnValue;
        }
        public static T[] Append<T>(T[] a, T val)
        {
            // The ref overload works on this local copy. The caller's variable keeps the old array
            // and only the returned array holds the new element.
            return Append<T>(ref a, val);
        }
        /// <summary>
        /// A null array becomes a one-element array. Otherwise Array.Resize copies into a new array
        /// one longer, so every append costs a full copy.
        /// </summary>
        public static T[] Append<T>(ref T[] a, T val)
        {
            if (a != null)
            {
                Array.Resize(ref a, a.Length + 1);
            }
            else
            {
                a = new T[1];
            }
            a[a.Length - 1] = val;
            return a;
        }

        /// <summary>
        /// Replacements run in pair order, and later pairs see earlier results: source {"a", "b"}
        /// with destination {"b", "c"} turns "a" into "c". destination needs at least as many
        /// entries as source.
        /// </summary>
        public static string[] Replace(string[] toProcess, string[] source, string[] destination)
        {
            string[] list = new string[toProcess.Length];
            for (int i = 0; i < toProcess.Length; i++)
            {
                list[i] = toProcess[i];
                for (int j = 0; j < source.Length; j++)
                {
                    list[i] = list[i].Replace(source[j], destination[j]);
                }
            }
            return list;
        }
        /// <summary>
        /// Same pairwise, in-order replacement as the array overload, for one string.
        /// </summary>
        public static string Replace(string toProcess, string[] source, string[] destination)
        {
            string ret = toProcess;
            for (int j = 0; j < source.Length; j++)
            {
                ret = ret.Replace(source[j], destination[j]);
            }
            return ret;
        }

        /// <summary>
        /// Handle for an instantiated UIElement overlay drawn over GUI. The cached screen centre
        /// and size let GUIDrawAllScaledImages place it again on every Repaint.
        /// </summary>
        public class GUIPostDrawnImage
        {
            internal Vector2 ScreenCenter;
            internal Vector2 ScreenSize;
            internal UIElement UIElementOverlay;
            internal int LastFrameDrawn;
            internal bool BlockIndicators;

            internal Texture2D Image
            {
                set
                {
                    // Writes into the overlay's first material texture slot.
                    UIElementOverlay.MaterialTextures[0].Texture = value;
                }
            }

            internal void UpdatePosition(Rect area)
            {
                UpdatePositionInternal(area);
            }

            /// <summary>
            /// The centre is min + size/2: rect (10, 20, 100, 40) gives size (100, 40) and centre
            /// (60, 40). Both values are pushed to the overlay at once and cached.
            /// </summary>
            private void UpdatePositionInternal(Rect area)
            {
                Vector2 min = new Vector2(area.xMin, area.yMin);
                Vector2 max = new Vector2(area.xMax, area.yMax);
                ScreenSize.x = max.x - min.x;
                ScreenSize.y = max.y - min.y;
                ScreenCenter.x = min.x;
                ScreenCenter.y = min.y;
                ScreenCenter += ScreenSize / 2;
                UIElementOverlay.SetScreenPosition(ScreenCenter, 0);
                UIElementOverlay.SetScreenScale(ScreenSize);
            }

            internal void UpdatePositionFromLastLayoutRect()
            {
                Rect r = GUILayoutUtility.GetLastRect();
                // Layout rects are relative to the current layout area, so the area's offset is
                // added to get screen coordinates.
                r.x += GUICurrentLayoutPosition.x;
                r.y += GUICurrentLayoutPosition.y;
                UpdatePositionInternal(r);
            }

            /// <summary>
            /// Destroys only the overlay's GameObject. GUIDrawAllScaledImages then drops this entry
            /// once the overlay is gone.
            /// </summary>
            internal void Die()
            {
                UnityEngine.Object.Destroy(UIElementOverlay.gameObject);
            }
        }

        public delegate void DCallInSeconds();
        public delegate void DGenericDelegate<T>(T obj);
        /// <summary>
        /// Predicate type used by Filter and produced by FilterNameContains.
        /// </summary>
        public delegate bool DIsValid<T>(T o);
        public delegate void DOnGUIForToolTip();
        internal delegate void DelegatePostLoadScene();
        public delegate void DelegateUpdateStatic();
        public delegate T GenericDelegateReturningType<T>(T obj);

    }
}
