/*
 * Collects runtime helpers for a Unity game. These are effect routines that stop particles, shrink
 * trails, scale effect sizes and fade material alpha, a queue of objects whose lights get set up
 * in one later pass, and typed PlayerPrefs wrappers keyed by a path with a default. Observable
 * float and int values notify listeners when they change, and a binder mirrors one such value onto
 * a status bar and a particle counter. Stat calls send values to Kongregate directly or batch
 * increments for a later flush. An ObjectInfo component draws icon buttons with tooltips and
 * builds radial menu blades that report clicks back to it.
 */
using System.Collections.Generic;
using UnityEngine;
using LandaVel;

namespace LandaVel
{
    /// <summary>
    /// Static helpers. The only state kept here is the pending light-setup list, so instances must
    /// be queued first and set up by a later call to AssureSetupLandavelInstancesLateUpdate.
    /// </summary>
    public class Game : Global
    {
        /// <summary>
        /// Filled by SetupLandavelInstance and fully drained by each
        /// AssureSetupLandavelInstancesLateUpdate call.
        /// </summary>
        static List<GameObject> LandavelInstancesToSetup = new List<GameObject>();
        public static void DisableEffects(GameObject parent)
        {
            // Emission is switched off through SetParticleEmmision. Then each active TrailRenderer
            // under parent gets its own shrink coroutine, since GetComponentsInChildren skips
            // inactive objects by default.
            SetParticleEmmision(parent, false);
            foreach (var t in parent.GetComponentsInChildren<TrailRenderer>())
                FadeOut(t);
        }
        public static void FadeOut(TrailRenderer trailer)
        {
            // The coroutine runs on InternalMonoBehavior, so the trail object needs no script of
            // its own to be faded.
            InternalMonoBehavior.StartCoroutine(FadeOutCoroutine(trailer));
        }
        static System.Collections.IEnumerator FadeOutCoroutine(TrailRenderer trailer)
        {
            // Shortening trail time each frame makes the trail shorter until it is gone. At 60 fps
            // a time of 0.3 takes about 18 frames, and the last step can leave time slightly below
            // zero, which ends the loop.
            while (trailer.time > 0)
            {
                trailer.time -= Time.deltaTime;
                // Yielding a plain value resumes the coroutine on the next frame.
                yield return 0;
            }
        }
        public static void SetupLandavelInstance(GameObject instance)
        {
            // Duplicates are ignored, so an instance queued several times before the pass is
            // handled once.
            if (!LandavelInstancesToSetup.Contains(instance))
                LandavelInstancesToSetup.Add(instance);
        }
        public static void AssureSetupLandavelInstancesLateUpdate()
        {
            // The list is copied and then cleared so that anything queued during the pass lands in
            // the emptied list for the next call, rather than changing the collection being
            // iterated.
            var array = LandavelInstancesToSetup.ToArray();
            LandavelInstancesToSetup.Clear();
            foreach (var go in array)
                OnBranchGO(go,
                           (obj) =>
                           {
                               // Only objects that have a Light and no LandaVelLight yet are
                               // handled, so running the pass again never adds a second
                               // LandaVelLight.
                               var l = obj.light;
                               if (l && !obj.GetComponent<LandaVelLight>())
                               {
                                   // Low quality turns the light off and leaves no LandaVelLight
                                   // on it; since the check needs an enabled light, a later pass
                                   // sees no light to set up.
                                   if (GameManager.Singleton && GameManager.Singleton.GlobalQuality < .35f)
                                   {
                                       // Threshold example: a GlobalQuality of 0.3 disables the
                                       // light, while 0.35 or above gets a LandaVelLight. With no
                                       // GameManager.Singleton, the component is always added.
                                       l.enabled = false;
                                       l = null;
                                   }
                                   else
                                       obj.AddComponent<LandaVelLight>();
                               }
                           });
        }
        public static void ApplyScaleToAllKnownEffects(GameObject parent, float scale)
        {
            // Widths and sizes are multiplied, so repeated calls compound. Scaling by 2 twice
            // leaves widths at four times the original. Objects with neither component are left
            // alone.
            OnBranchGO(parent, (o) =>
                            {
                                var tr = AdvancedMonoBehavior.Get<TrailRenderer>(o);
                                if (tr)
                                {
                                    tr.startWidth *= scale;
                                    tr.endWidth *= scale;
                                }
                                var pe = AdvancedMonoBehavior.Get<ParticleEmitter>(o);
                                if (pe)
                                {
                                    // Both bounds scale together, so their ratio holds. A minSize
                                    // of 0.5 and a maxSize of 1 at scale 0.5 become 0.25 and 0.5.
                                    pe.maxSize *= scale;
                                    pe.minSize *= scale;
                                }
                            });
        }
        public static void FadeOutAlpha(GameObject o, bool includeBranch, float time)
        {
            // A null or destroyed object starts nothing. Otherwise BaseGameManager.Singleton must
            // exist, because the coroutine is started on it.
            if (!o)
                return;
            BaseGameManager.Singleton.StartCoroutine(FadeOutAlphaCoroutine(o, includeBranch, time));
        }
        public static void FadeOutAlphaAndDestroy(GameObject o, float time)
        {
            if (o)
            {
                FadeOutAlpha(o, true, time);
                // Destruction is scheduled for the same delay as the fade, so the object is
                // removed when its alpha reaches zero.
                Object.Destroy(o, time);
            }
        }
        public static void GracefulDestroy(GameObject o)
        {
            // Fades and destroys over half a second.
            GracefulDestroy(o, .5F);
        }
        public static void GracefulDestroy(GameObject o, float time)
        {
            // Same fade-then-destroy sequence as FadeOutAlphaAndDestroy.
            FadeOutAlpha(o, true, time);
            Object.Destroy(o, time);
        }

        /// <summary>
        /// Records each affected material's original colour. A late-update delegate then sets alpha
        /// to the original times remaining over total time. The coroutine itself only waits for the
        /// countdown to end and then unregisters the delegate. With time 1 and an original alpha of
        /// 0.8, alpha is 0.6 after 0.25 s.
        /// </summary>
        static System.Collections.IEnumerator FadeOutAlphaCoroutine(GameObject o, bool includeBranch, float time)
        {
            // Alpha is always derived from the stored starting colour, never from the current one,
            // so the per-frame factor does not compound.
            var originalColors = new Dictionary<Material, Color>();
            if (!o)
            {
                // An object already gone when the coroutine starts waits one frame and ends
                // without touching any material.
                yield return 0;
                yield break;
            }
            // With includeBranch, each material reported by OnBranchMaterials that has a _Color
            // property is faded. Otherwise only the object's own renderer material is faded.
            if (includeBranch)
                OnBranchMaterials(o,
                                  (Material m) =>
                                      {
                                          if (m.HasProperty("_Color"))
                                          {
                                              originalColors.Add(m, m.color);
                                          }
                                      });
            else if (o.renderer && o.renderer.material)
            {
                // Renderer.material gives this renderer its own material instance, so the fade
                // does not change other objects that share the same material asset.
                var m = o.renderer.material;
                if (m.HasProperty("_Color"))
                {
                    originalColors.Add(m, m.color);
                }
            }
            // maxTime stays fixed as the divisor while time counts down to zero.
            var maxTime = time;

            BaseGameManager.DelegateUpdateStatic onUpdate = delegate
                                                                {
                                                                    // The clamp at zero makes the final frame set alpha
                                                                    // to exactly 0 rather than a negative value.
                                                                    time = Mathf.Max(time - Time.deltaTime,
                                                                                     0);
                                                                    foreach (Material m in originalColors.Keys)
                                                                    {
                                                                        var c = originalColors[m];
                                                                        // Example: with maxTime 2 and 0.5 s elapsed, time is
                                                                        // 1.5, so an original alpha of 1 becomes 0.75.
                                                                        c.a *= time/maxTime;
                                                                        m.color = c;
                                                                    }
                                                                };
            // All per-frame colour work is done by this registered delegate. It has to be removed
            // afterwards, or it would keep writing colours.
            BaseGameManager.DelegatesLateUpdateStatic.Add(onUpdate);
            // The loop never decrements time itself. It ends only because the delegate and this
            // coroutine share the captured time variable. A time of zero or less registers and
            // removes the delegate in the same step, so colours stay unchanged.
            while (time > 0)
                yield return 1;
            // The same delegate instance that was added is removed. Materials keep the alpha last
            // written, which is zero after a full fade.
            BaseGameManager.DelegatesLateUpdateStatic.Remove(onUpdate);
        }
    }

    /// <summary>
    /// Base for typed PlayerPrefs wrappers. It holds the key and the default, and subclasses read
    /// or write PlayerPrefs on every property access with no caching. Each subclass constructor
    /// must call Setup, because PrefPath is null until then.
    /// </summary>
    internal class PlayerPrefferences<T>
    {
        /// <summary>
        /// The key as supplied. PrefPath, the key actually used for reads and writes, is rebuilt
        /// from it by UpdatePrefPath.
        /// </summary>
        string BasePrefPath;
        protected string PrefPath;
        protected T Default;

        /// <summary>
        /// Write-only. Setting a new key immediately rederives PrefPath, so the next Value access
        /// uses it.
        /// </summary>
        internal string PreferencePath
        {
            set
            {
                BasePrefPath = value;
                UpdatePrefPath();
            }
        }

        private EDependancies Dependancies;

        protected void Setup(string prefPath, T defaultValue, EDependancies dependancies)
        {
            BasePrefPath = prefPath;
            Default = defaultValue;
            Dependancies = dependancies;
            // Going through the setter is what fills PrefPath. Without it, Value would read and
            // write with a null key.
            PreferencePath = prefPath;
            // Subscription needs both the Difficulty flag and an existing
            // BaseGameManager.Singleton. An object built before the singleton exists is not
            // subscribed.
            if (((Dependancies & EDependancies.Difficulty) != 0) && BaseGameManager.Singleton)
                BaseGameManager.Singleton.DelegatesDifficultyLevelChanged.Add(DifficultyLevelChanged);
        }

        void DifficultyLevelChanged()
        {
            UpdatePrefPath();
        }

        protected void UpdatePrefPath()
        {
            // The key in use is always the base key unchanged.
            PrefPath = BasePrefPath;
            if ((((Dependancies & EDependancies.Difficulty) != 0) && BaseGameManager.Singleton))
                Debug.LogError("System obsolete, must fix if using difficulty level");
        }

        /// <summary>
        /// Flags, so dependencies can be combined and tested with a bitwise AND, as Setup does.
        /// </summary>
        [System.Flags]
        internal enum EDependancies
        {
            None = 0,
            Difficulty = 1,
        }
    }
    /// <summary>
    /// Int preference that doubles as a boolean. True is stored as 1 and false as 0, and any
    /// nonzero stored value reads as true.
    /// </summary>
    internal class PlayerPrefsInt : PlayerPrefferences<int>
    {
        public PlayerPrefsInt(string prefPath, int defaultValue, EDependancies dependancies)
        {
            Setup(prefPath, defaultValue, dependancies);
        }
        public PlayerPrefsInt(string prefPath, int defaultValue)
        {
            Setup(prefPath, defaultValue, EDependancies.None);
        }
        public PlayerPrefsInt(string prefPath, bool defaultValue, EDependancies dependancies)
        {
            Setup(prefPath, (defaultValue) ? 1 : 0, dependancies);
        }
        public PlayerPrefsInt(string prefPath, bool defaultValue)
        {
            Setup(prefPath, (defaultValue) ? 1 : 0, EDependancies.None);
        }
        internal int Value
        {
            // Every read queries PlayerPrefs, and a key that was never written returns Default.
            get { return PlayerPrefs.GetInt(PrefPath, Default); }
            // The write goes to PlayerPrefs at once. Unity persists it to disk on PlayerPrefs.Save
            // or a normal quit.
            set { PlayerPrefs.SetInt(PrefPath, value); }
        }
        internal bool Boolean
        {
            // Example: a stored 2 reads as true, and writing true then stores 1.
            get { return Value != 0; }
            set { Value = (value) ? 1 : 0; }
        }
        /// <summary>
        /// Lets the wrapper stand where a bool or int is expected. Each conversion reads
        /// PlayerPrefs again, and a null wrapper throws NullReferenceException here.
        /// </summary>
        public static implicit operator bool(PlayerPrefsInt t)
        {
            return t.Boolean;
        }
        public static implicit operator int(PlayerPrefsInt t)
        {
            return t.Value;
        }
    }
    /// <summary>
    /// Float counterpart of PlayerPrefsInt, with no boolean view.
    /// </summary>
    internal class PlayerPrefsFloat : PlayerPrefferences<float>
    {
        public PlayerPrefsFloat(string prefPath, float defaultValue, EDependancies dependancies)
        {
            Setup(prefPath, defaultValue, dependancies);
        }
        public PlayerPrefsFloat(string prefPath, float defaultValue)
        {
            Setup(prefPath, defaultValue, EDependancies.None);
        }
        internal float Value
        {
            get { return PlayerPrefs.GetFloat(PrefPath, Default); }
            set { PlayerPrefs.SetFloat(PrefPath, value); }
        }
        public static implicit operator float(PlayerPrefsFloat t)
        {
            return t.Value;
        }
    }

    internal class PlayerPrefsString : PlayerPrefferences<string>
    {
        public PlayerPrefsString(string prefPath, string defaultValue, EDependancies dependancies)
        {
            Setup(prefPath, defaultValue, dependancies);
        }
        public PlayerPrefsString(string prefPath, string defaultValue)
        {
            Setup(prefPath, defaultValue, EDependancies.None);
        }
        internal string Value
        {
            // GetString returns Default when the key is absent.
            get { return PlayerPrefs.GetString(PrefPath, Default); }
            set { PlayerPrefs.SetString(PrefPath, value); }
        }
    }

    /// <summary>
    /// Untyped base so widgets can read Normalized and an int pair without knowing the value type.
    /// Listeners live in a list created on first access, and Changed does nothing when no list was
    /// ever created.
    /// </summary>
    [System.Serializable]
    public abstract class AdvancedValue
    {
        public delegate void ChangedDelegate(AdvancedValue value);
        /// <summary>
        /// Stays null until ChangedDelegates is first read, so a value nobody observes allocates no
        /// list.
        /// </summary>
        List<ChangedDelegate> _ChangedDelegates;

        protected AdvancedValue()
        {
        }
        /// <summary>
        /// The base version is a plain auto-property unrelated to any stored value. AdvancedFloat
        /// and AdvancedInt override it as value over maximum.
        /// </summary>
        public virtual float Normalized { get; set; }
        /// <summary>
        /// Both ints come from one call. Subclasses that do not override this report 0 and 0.
        /// </summary>
        protected virtual void GetInts(out int value, out int maxValue)
        {
            value = 0;
            maxValue = 0;
        }
        public int IntValue
        {
            get
            {
                int value, maxValue;
                // Keeps only the first output. IntMaxValue below keeps the second.
                GetInts(out value, out maxValue);
                return value;
            }
        }
        public int IntMaxValue
        {
            get
            {
                int value, maxValue;
                GetInts(out value, out maxValue);
                return maxValue;
            }
        }
        public List<ChangedDelegate> ChangedDelegates
        {
            get
            {
                if (_ChangedDelegates == null)
                    _ChangedDelegates = new List<ChangedDelegate>();
                return _ChangedDelegates;
            }
        }
        /// <summary>
        /// Listeners are invoked synchronously in registration order. A listener must not add or
        /// remove entries during this loop, since List enumeration throws when the list changes.
        /// </summary>
        protected void Changed()
        {
            if (_ChangedDelegates != null)
                foreach (var d in _ChangedDelegates)
                    d(this);
        }
    }

    /// <summary>
    /// Value and maximum are serialized fields so Unity's inspector and serializer see them. The
    /// public setters notify listeners only when EqualityComparer&lt;T&gt;.Default reports a
    /// difference.
    /// </summary>
    [System.Serializable]
    public class AdvancedValue<T>: AdvancedValue
    {
        [SerializeField] protected T _Value;
        [SerializeField] protected T _ValueMax;
        public AdvancedValue()
        {
        }
        public T Value
        {
            get { return _Value; }
            set
            {
                // Assigning an equal value is ignored, so setting 5 twice notifies once.
                // Subclasses writing _Value directly bypass notification.
                if (!EqualityComparer<T>.Default.Equals(_Value, value))
                {
                    _Value = value;
                    Changed();
                }
            }
        }
        public T ValueMax
        {
            get { return _ValueMax; }
            set
            {
                // A maximum change also notifies, because Normalized and IntMaxValue depend on it.
                if (!EqualityComparer<T>.Default.Equals(_ValueMax, value))
                {
                    _ValueMax = value;
                    Changed();
                }
            }
        }
        /// <summary>
        /// Reads the field directly, with no notification. A null instance throws here.
        /// </summary>
        public static implicit operator T(AdvancedValue<T> t)
        {
            return t._Value;
        }
    }

    [System.Serializable]
    public class AdvancedFloat : AdvancedValue<float>
    {
        public AdvancedFloat()
        {
        }
        public override float Normalized
        {
            // A zero maximum yields 0 instead of dividing. A value of 30 with a maximum of 120
            // gives 0.25. Results outside 0..1 are not clamped.
            get { return _ValueMax == 0 ? 0 : _Value/_ValueMax; }
            // Setting 0.5 with a maximum of 120 stores 60 and notifies through Value.
            set { Value = value*_ValueMax; }
        }
        /// <summary>
        /// The clamp applies only on write: with a maximum of 100, writing 130 stores 100 and
        /// writing -5 stores 0. Reads return Value as is.
        /// </summary>
        public float ClampedValue
        {
            get { return Value; }
            set
            {
                value = Mathf.Clamp(value, 0, ValueMax);
                Value = value;
            }
        }
        protected override void GetInts(out int value, out int maxValue)
        {
            // Casting truncates toward zero, so 7.9 becomes 7 and -0.5 becomes 0.
            value = (int)Value;
            maxValue = (int)ValueMax;
        }
    }
    [System.Serializable]
    public class AdvancedInt : AdvancedValue<int>
    {
        public AdvancedInt()
        {
        }
        public override float Normalized
        {
            // Float division avoids integer truncation: 3 of 4 gives 0.75, not 0.
            get { return (_ValueMax == 0) ? 0 : (float)_Value/(float)_ValueMax; }
            // The product is truncated: 0.5 of a maximum of 7 is 3.5, stored as 3.
            set { Value = (int)(value*(float)_ValueMax); }
        }
        protected override void GetInts(out int value, out int maxValue)
        {
            value = Value;
            maxValue = ValueMax;
        }
    }
    /// <summary>
    /// Binds one AdvancedValue to a status bar and a particle counter placed under a parent. Setup
    /// resolves the widgets, but it does not push the current value. So a Value assigned before
    /// Setup appears only on its next change or an AutoConnect call. Disable removes or hides the
    /// widgets.
    /// </summary>
    [System.Serializable]
    public class DisplayedAdvancedValue
    {
        /// <summary>
        /// Offset added to the captured parent position when AutoPosition is not None.
        /// </summary>
        public Vector3 Position = new Vector3(0, 0, 10);
        /// <summary>
        /// Templates resolved through Global.AssureInTree during Setup. The result may be the
        /// template itself or another object, and Disable treats these two cases differently.
        /// </summary>
        public GUINormalizedStatusBar StatusBarOriginal;
        public ParticleItemCountDisplay ParticleItemCountOriginal;

        GUINormalizedStatusBar StatusBar;
        ParticleItemCountDisplay ParticleItemCount;
        /// <summary>
        /// Multiplies ParticleItemCount.Size once, during the first Setup.
        /// </summary>
        public float UniformScale = 1;

        /// <summary>
        /// Any value other than None positions the counter. Only SideBasedOnParentLocal changes how
        /// the base position is found.
        /// </summary>
        public enum EAutoposition
        {
            None,
            SideBasedOnParentLocal,
            CenterOnX,
        }
        public EAutoposition AutoPosition;

        /// <summary>
        /// Captured once at the first Setup. Later Setup calls reuse it even if the parent has
        /// moved.
        /// </summary>
        Vector3 SetupParentLocalPosition;
        private AdvancedValue _Value;

        public enum EMoveToCamera
        {
            None,
            HUDCamera,
        }

        public EMoveToCamera MoveToCamera;

        public AdvancedValue Value
        {
            get { return _Value; }
            set
            {
                // Reassigning the same instance does nothing. The old value loses this
                // subscription before the new one gains it, so only one value drives the widgets.
                if (_Value != value)
                {
                    if (_Value != null)
                        _Value.ChangedDelegates.Remove(Changed);
                    _Value = value;
                    _Value.ChangedDelegates.Add(Changed);
                    Changed();
                }
            }
        }
        /// <summary>
        /// Pushes Normalized to the bar and the int pair to the counter. Widgets that have not been
        /// resolved yet are skipped.
        /// </summary>
        void Changed()
        {
            if (Value == null)
                return;
            if (StatusBar)
                StatusBar.NormalizedValue = Value.Normalized;
            if (ParticleItemCount)
            {
                ParticleItemCount.ItemCount = Value.IntValue;
                ParticleItemCount.MaxItemCount = Value.IntMaxValue;
            }
        }
        /// <summary>
        /// Listener overload. It ignores notifications from any value other than the current one.
        /// </summary>
        void Changed(AdvancedValue value)
        {
            if (Value == value)
                Changed();
        }

        /// <summary>
        /// Takes the first bar under parent whose name starts with prefix, then refreshes. With no
        /// match, StatusBar keeps its previous reference.
        /// </summary>
        public void AutoConnect(GameObject parent, string prefix)
        {
            foreach (var bar in parent.GetComponentsInChildren<GUINormalizedStatusBar>())
            {
                if (bar.name.StartsWith(prefix))
                {
                    StatusBar = bar;
                    break;
                }
            }
            Changed();
        }

        /// <summary>
        /// Guards the one-time work, so repeated Setup calls neither resolve widgets again nor
        /// rescale Size again.
        /// </summary>
        bool FirstSetupComplete;
        public void Setup(GameObject parent)
        {
            if (!FirstSetupComplete)
            {
                SetupParentLocalPosition = parent.transform.localPosition;
                if (AutoPosition == EAutoposition.SideBasedOnParentLocal)
                {
                    var t = parent.transform;
                    // Climbs until a nonzero local x is found or the root is passed. The first
                    // pass rereads the parent itself. Example: parent x 0 and grandparent x -1.5
                    // capture the grandparent's position.
                    while (SetupParentLocalPosition.x == 0 && t)
                    {
                        SetupParentLocalPosition = t.localPosition;
                        t = t.parent;
                    }
                }
                if (ParticleItemCountOriginal)
                    ParticleItemCount =
                        Global.AssureInTree(parent, ParticleItemCountOriginal.gameObject).GetComponent
                            <ParticleItemCountDisplay>();
                if (StatusBarOriginal)
                    StatusBar =
                        Global.AssureInTree(parent, StatusBarOriginal.gameObject).GetComponent<GUINormalizedStatusBar>
                            ();
                if (ParticleItemCount)
                    ParticleItemCount.Size *= UniformScale;
                FirstSetupComplete = true;
            }
            // Runs on every Setup call, not only the first.
            if ((MoveToCamera == EMoveToCamera.HUDCamera) && ParticleItemCount)
                BaseGameManager.Singleton.MoveToHUDCamera(ParticleItemCount.gameObject);
            if (AutoPosition != EAutoposition.None)
            {
                var p = SetupParentLocalPosition;
                p += Position;
                // When the captured x is negative, the summed x is negated. A captured x of -2
                // with a Position x of 0.5 gives -1.5, which is written as 1.5.
                if (SetupParentLocalPosition.x < 0)
                    p.x *= -1;
                if (ParticleItemCount)
                {
                    ParticleItemCount.transform.localPosition = p;
                    ParticleItemCount.transform.localRotation = new Quaternion();
                }
            }
        }

        public void Disable()
        {
            // Does nothing before the first Setup. A resolved widget other than its template is
            // destroyed, while a template in use is only deactivated. References are cleared so
            // Changed stops writing to them, and FirstSetupComplete stays set, so a later Setup
            // skips the resolving block.
            if (FirstSetupComplete)
            {
                if (ParticleItemCount)
                {
                    if (ParticleItemCount != ParticleItemCountOriginal)
                        Object.Destroy(ParticleItemCount.gameObject);
                    else
                        ParticleItemCount.gameObject.SetActiveRecursively(false);
                    ParticleItemCount = null;
                }
                if (StatusBar)
                {
                    if (StatusBar != StatusBarOriginal)
                        Object.Destroy(StatusBar.gameObject);
                    else
                        StatusBar.gameObject.SetActiveRecursively(false);
                    StatusBar = null;
                }
            }
        }

        ~DisplayedAdvancedValue()
        {
        }
    }

    /// <summary>
    /// Sends statistics to Kongregate. Submit sends a value directly, while Increment adds to a
    /// per-ID total that SubmitAccumulated sends and clears.
    /// </summary>
    public class Stat
    {
        /// <summary>
        /// When true, every Submit also flushes the accumulated increments.
        /// </summary>
        public static bool SubmitIncrementsWithSubmit = true;
        static Dictionary<string, int> AccumulatedStats = new Dictionary<string, int>();

        public static void Submit(string fullStatisticID, int statisticValue)
        {
            if (Kongregate.isConnected)
                Kongregate.SubmitStat(fullStatisticID, statisticValue);
            if (SubmitIncrementsWithSubmit)
                SubmitAccumulated();
        }
        public static void SubmitAccumulated()
        {
            foreach (var id in AccumulatedStats.Keys)
                Kongregate.SubmitStat(id, AccumulatedStats[id]);
            // Cleared after sending, so each increment is submitted once.
            AccumulatedStats.Clear();
        }
        public static void Increment(string fullStatisticID, int amountToAdd = 1)
        {
            if (Kongregate.isConnected)
            {
                // Increments made while disconnected are dropped, not held. Two default calls
                // followed by one with amount 3 for the same ID send 5 at the next flush.
                if (!AccumulatedStats.ContainsKey(fullStatisticID))
                    AccumulatedStats.Add(fullStatisticID, 0);
                AccumulatedStats[fullStatisticID] += amountToAdd;
            }
        }
    }
}

    /// <summary>
    /// Describes an object for the UI: icon, translated name and description, and a sort key. It
    /// draws the icon as a button or label with a tooltip, lets DisableToolButton hooks disable or
    /// restyle a button, and builds radial menu blades whose click and hover events are routed back
    /// to the described object.
    /// </summary>
    [AddComponentMenu("Custom Scripts/Object Info")]
    public class ObjectInfo : AdvancedMonoBehavior
    {
        public Texture2D _Icon;
        public Translator.Translation Name = new Translator.Translation();
        public Translator.Translation Description = new Translator.Translation();
        /// <summary>
        /// Ascending sort key used by Sort. Objects without ObjectInfo count as 0.
        /// </summary>
        public float SortValue;

        public delegate void TooltipDelegate(ObjectInfo info);

        public GameObject Prefab
        {
            get { return gameObject; }
        }
        internal Texture2D Icon
        {
            get { return _Icon; }
        }
        static Texture2D MissingTexture
        {
            get { return EditorResources.Primary.GUITexture.Missing; }
        }

        internal TooltipDelegate _OnTooltipDelegate;
        /// <summary>
        /// The getter falls back to DefaultTooltipDelegate when none is assigned, so it never
        /// returns null.
        /// </summary>
        public TooltipDelegate OnTooltipDelegate
        {
            get
            {
                if (_OnTooltipDelegate != null)
                    return _OnTooltipDelegate;
                return DefaultTooltipDelegate;
            }
            set { _OnTooltipDelegate = value; }
        }

        /// <summary>
        /// Draws this component's own Name and Description; the info argument is not read.
        /// BroadcastMessage then lets components on this object and its children add tooltip
        /// content through OnGUIObjectInfoTooltip, with no error if none handle it.
        /// </summary>
        public void DefaultTooltipDelegate(ObjectInfo info)
        {
            GUILayout.BeginVertical();
            BaseGameManager.GUILayoutLabelByGUICast(Name, "Title");
            BaseGameManager.GUILayoutLabelByGUICast(Description, "Description");
            BroadcastMessage("OnGUIObjectInfoTooltip", SendMessageOptions.DontRequireReceiver);
            GUILayout.EndVertical();
        }

        public static float GetSortValue(GameObject o)
        {
            var oi = Get<ObjectInfo>(o);
            return oi ? oi.SortValue : 0;
        }
        /// <summary>
        /// Sorts ascending by SortValue. List.Sort is not stable, so entries with equal values may
        /// change order.
        /// </summary>
        public static void Sort<T>(List<T> listToSort) where T: Component
        {
            listToSort.Sort((o1, o2) =>
                                {
                                    var f1 = GetSortValue(o1.gameObject);
                                    var f2 = GetSortValue(o2.gameObject);
                                    if (f1 < f2)
                                        return -1;
                                    if (f1 > f2)
                                        return 1;
                                    return 0;
                                });
        }

        /// <summary>
        /// Drawn as the tooltip when a GameObject lacks ObjectInfo or none was supplied.
        /// </summary>
        static void ErrorTooltipDelegate(GameObject go)
        {
            GUILayout.BeginVertical();
            if (go)
            {
                Global.GUILayoutSingleLineLabel(go.name, GameManager.FontSizeNormal);
                GUILayout.Label("Could not find an ObjectInfo component on this GameObject.  You must add this component for the display to work properly.");
            }
            else
                GUILayout.Label("No GameObject supplied.");
            GUILayout.EndVertical();
        }

 public delegate void ButtonClickDelegate();

 /// <summary>
 /// Uses the skin's button style.
 /// </summary>
 public void OnGUILayoutButtonIcon(int width, int height, ButtonClickDelegate d)
 {
  this.OnGUILayoutButtonIcon(width, height, d, GUI.skin.button);
 }

 /// <summary>
 /// Hook that returns true to disable this object's button. Through the ref parameters it can also
 /// swap the texture and tooltip, and those swaps take effect even when it returns false.
 /// </summary>
 public delegate bool DDisableButton(ObjectInfo thisObjectInfo,
                                     ref Texture2D buttonTexture,
                                     ref Global.DOnGUIForToolTip tooltipDelegate);

 /// <summary>
 /// Static and shared by every ObjectInfo. Hooks run in list order until one returns true.
 /// </summary>
 public static List<DDisableButton> DisableToolButton = new List<DDisableButton>();

 /// <summary>
 /// A disabled button, or any call without a click delegate, is drawn as a label instead, so it
 /// never fires. Only an enabled call with a delegate uses GUILayout.Button.
 /// </summary>
 public void OnGUILayoutButtonIcon(int width, int height, ButtonClickDelegate d, GUIStyle style)
 {
  var texture = Icon;
  // Starts from the surrounding GUI.enabled. A button inside a disabled GUI region stays disabled
  // and skips the hooks.
  var disabled = !GUI.enabled;
  Global.DOnGUIForToolTip toolTipDelegate = OnGUIDoTooltip;
  if (style == null)
   style = GUI.skin.button;
  if (!disabled)
   foreach (var dd in DisableToolButton)
    if (dd(this, ref texture, ref toolTipDelegate))
    {
     disabled = true;
     Debug.Log("Disabled");
     break;
    }
  // Saved and restored at the end so the GUI.enabled changes below do not leak into controls drawn
  // after this one.
  var oldEnabled = GUI.enabled;
  GUI.enabled = !disabled;
  if (!GUI.enabled || d == null)
  {
   // GUI.enabled is set back to true for the label. Its disabled look comes from the Disabled
   // style variant and the alpha change below.
   GUI.enabled = true;
   // For a style named button this looks up buttonDisabled. Labels take this path too, and
   // FindStyle returning null keeps the given style.
   var repStyle = GUI.skin.FindStyle(style.name + "Disabled");
   if (repStyle != null)
    style = repStyle;
   if (d != null)
    GUI.color *= new Color(1, 1, 1, .5f);
   GUILayout.Label(new GUIContent(texture, Global.AddTooltip(gameObject, Name, toolTipDelegate)),
                   style,
                   GUILayout.Width(width),
                   GUILayout.Height(height));
   if (d != null)
    GUI.color *= new Color(1, 1, 1, 2);
  }
  else if (GUILayout.Button(new GUIContent(texture, Global.AddTooltip(gameObject, Name, toolTipDelegate)),
                            style,
                            GUILayout.Width(width),
                            GUILayout.Height(height)))
   if (d != null)
    d();
  GUI.enabled = oldEnabled;
  Global.GUIRecordLastControl(this);
 }

 public void OnGUILayoutLabelIcon(int width, int height)
 {
  // Passes the label style and no delegate, so this always takes the label branch.
  this.OnGUILayoutButtonIcon(width, height, null, GUI.skin.label);
 }

 public void OnGUIDoTooltip()
 {
  // Unity's destroyed-object check makes this return early once the component is gone.
  if (!this)
   return;
  if (OnTooltipDelegate != null)
   OnTooltipDelegate(this);
 }

 /// <summary>
 /// When go has ObjectInfo, the work goes to the instance methods. Otherwise MissingTexture is
 /// drawn with an explanatory tooltip, as a label or as a button that still invokes d.
 /// </summary>
 public static void OnGUILayoutButtonIcon(GameObject go,
                                          int width,
                                          int height,
                                          ButtonClickDelegate d,
                                          bool asLabel)
        {
            GUIContent c;
            if (go)
            {
                var oi = go.GetComponent<ObjectInfo>();
                if (oi)
                {
                    if (asLabel)
                        oi.OnGUILayoutLabelIcon(width, height);
                    else
                        oi.OnGUILayoutButtonIcon(width, height, d);
                    return;
                }
                else
                    c = new GUIContent(MissingTexture,
                                       Global.AddTooltip(go, "Missing ObjectInfo",
                                                         () => ErrorTooltipDelegate(go)));
            }
            else
                c = new GUIContent(MissingTexture,
                                   Global.AddTooltip(go, "No GameObject Supplied",
                                                     () => ErrorTooltipDelegate(go)));
            if (asLabel)
                GUILayout.Label(c, GUILayout.Width(width), GUILayout.Height(height));
            else if (GUILayout.Button(c, GUILayout.Width(width), GUILayout.Height(height)) && d != null)
                d();
        }
        public bool IsMouseInsideLastButton()
        {
            // Meaningful only right after the control in question is drawn, since GetLastRect
            // refers to the most recent GUILayout control.
            if (GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition))
                return true;
            return false;

        }
        public static void OnGUILayoutButtonIcon(Component go, int width, int height, ButtonClickDelegate d)
        {
            // The (GameObject)null cast selects the five-argument overload. A destroyed Component
            // also fails Unity's null check and takes this path.
            if (!go)
                OnGUILayoutButtonIcon((GameObject)null, width, height, d, false);
            else
                OnGUILayoutButtonIcon(go.gameObject, width, height, d, false);
        }
        public static void OnGUILayoutLabelIcon(Component go, int width, int height)
        {
            if (!go)
                OnGUILayoutButtonIcon((GameObject)null, width, height, null, true);
            else
                OnGUILayoutButtonIcon(go.gameObject, width, height, null, true);
        }
        public delegate void OnClickDelegate(ObjectInfo objectClicked, UIElement sender);
        /// <summary>
        /// Instantiates one blade per ObjectInfo, fanned around the z axis and centred on zero.
        /// With 4 objects spaced 30 degrees apart, the start is -60, giving rotations of -60, -30,
        /// 0 and 30. The blades are returned unparented for the caller to place.
        /// </summary>
        public static List<GameObject> BuildRadialMenuBlades(List<ObjectInfo> objectsToPopulateList, GameObject menuBladePrefab,
                                      float bladeAngleSeperation, float primaryAngle, OnClickDelegate clickDelegate)
        {
            float sectionAngle = primaryAngle;
            var l = new List<GameObject>();
            if (menuBladePrefab == null)
                menuBladePrefab = BaseGameManager.Singleton.BaseGUIResources.RadialMenuDefaultBladePrefab;

            sectionAngle = -((objectsToPopulateList.Count * bladeAngleSeperation) / 2);
            foreach (var o in objectsToPopulateList)
            {
                var blade = (GameObject)Instantiate(menuBladePrefab);
                l.Add(blade);
                blade.transform.localRotation = Quaternion.Euler(0, 0, sectionAngle);
                Global.OnBranchMaterials(blade, (m) =>
                                         {
                                             // Materials whose texture name begins with this
                                             // marker get this object's icon.
                                             if (m.mainTexture.name.StartsWith("_IconToReplace_"))
                                                 m.mainTexture = o.Icon;
                                         });
                Global.OnBranch<UIElement>(blade,
                                    (e) =>
                                    {
                                        UIElement.OnEventDelegate d =
                                            (nameOfEvent, elementClicked) =>
                                            {
                                                // Events that arrive after the described object is
                                                // destroyed are ignored.
                                                if (!o)
                                                    return;
                                                if ((clickDelegate != null) && (nameOfEvent == "OnClick"))
                                                    clickDelegate(o, elementClicked);
                                                // Hovering sets this frame's tooltip to the
                                                // described object's own tooltip delegate.
                                                if (nameOfEvent == "OnMouseHover")
                                                    Global.SetDefaultOnGUIForTooltipForThisFrame(o.gameObject, o.ToString(),
                                                                                          () =>
                                                                                          {
                                                                                              o.OnTooltipDelegate(o);
                                                                                          });
                                            };
                                        e.OnEventDelegates.Add(d);
                                    });
                sectionAngle += bladeAngleSeperation;
            }
            return l;
        }
    }
