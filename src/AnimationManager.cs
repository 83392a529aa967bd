/*
 * Wraps a Unity Animation component so that each clip is tracked by a state wrapper. The wrapper
 * records the clip's play state, duration multiplier, layer, blend mode and an optional follow-on
 * that starts when it stops playing. AnimationManager fills the wrapper once, from Start or the
 * first Wrapper access: PlayImmediately entries are played (or chained through PlayOnCompletion
 * when PlayInSequence is set), and Animations entries are only registered. Each Update sets the
 * shared speed multiplier, which is zero while PauseTime counts down. It then calls PassTime so
 * ended states are marked Finished, and plays the default clip or destroys the object when none
 * remain Playing. Playback speed comes from the owner multiplier, the clip length and each state's
 * duration multiplier, so changing either re-applies normalizedSpeed.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;

using LandaVel;

[System.Serializable]
public class AnimationWrapper
    {
    /// <summary>
    /// Assigned by AnimationManager.Awake when the parameterless constructor is used; every lookup,
    /// AddClip and CrossFade goes through it, so it must be set before any state wrapper is created
    /// or played.
    /// </summary>
    internal Animation AnimationToWrap;

    internal AnimationWrapper()
        {

        }

    internal AnimationWrapper (Animation animation)
        {
        AnimationToWrap = animation;

        }

    private float _AnimationSpeedMultiplier = 1.0f;

    /// <summary>
    /// A change re-applies normalizedSpeed to every registered state; assigning the current value
    /// does nothing, and 0 freezes playback because normalizedSpeed becomes 0.
    /// </summary>
    internal float AnimationSpeedMultiplier
        {
        get
            {
            return _AnimationSpeedMultiplier;
            }
        set
            {
            if (_AnimationSpeedMultiplier != value)
                {
                _AnimationSpeedMultiplier = value;
                UpdateAnimationSpeeds();
                }
            }
        }
    /// <summary>
    /// Changed only by the AnimationStateWrapper.Owner setter, which removes a wrapper from its old
    /// owner and adds it to the new one; Get, FinishAll, PassTime and UpdateAnimationSpeeds all
    /// iterate this list.
    /// </summary>
    List<AnimationStateWrapper> AnimationStateWrappers = new List<AnimationStateWrapper>();

    [System.Serializable]
    public class AnimationStateWrapper
        {
        public AnimationClip _Clip;

        public AnimationBlendMode BlendMode;
        public int Layer;

        public float _CrossFadeTime;

        /// <summary>
        /// A stored value of zero or below falls back to 0.5 seconds, so an unset inspector field
        /// still cross-fades.
        /// </summary>
        internal float CrossFadeTime
            {
            get
                {
                if (_CrossFadeTime > 0.0f)
                    return _CrossFadeTime;
                else
                    return 0.5f;
                }
            set
                {
                _CrossFadeTime = value;
                }
            }

        internal AnimationState AnimationState;
        /// <summary>
        /// Scales one cycle relative to the clip length: 2 makes a 1.5 s clip take 3 s. Zero means
        /// unset; UpdateAnimationStateTime skips it and AnimationManager replaces it with 1.
        /// </summary>
        public float _DurationMultiplier;

        public AnimationClip Clip
            {
            get
                {
                return _Clip;
                }

            set
                {
                _Clip = value;
                }
            }

        internal WrapMode WrapMode
            {
            get
                {
                return Clip.wrapMode;
                }
            }

        /// <summary>
        /// Only Once and Default clips are finished by PassTime when normalizedTime passes 1; clips
        /// with other wrap modes stay Playing there.
        /// </summary>
        internal bool FinishAtEnd
            {
            get
                {
                if (WrapMode == WrapMode.Default || WrapMode == WrapMode.Once)
                    {
                    return true;
                    }

                return false;
                }
            }

        /// <summary>
        /// Started whenever this state leaves Playing, whether PassTime finds its end or FinishAll
        /// ends it; AnimationManager uses it to chain PlayImmediately entries.
        /// </summary>
        public AnimationStateWrapper PlayOnCompletion;

        public enum EPlayState
            {
            Stopped,
            Playing,
            Finished,
            }

        internal EPlayState _PlayState = EPlayState.Stopped;

        internal EPlayState PlayState
            {
            get
                {
                return _PlayState;
                }
            // Only a change away from Playing starts PlayOnCompletion; Stopped to Finished or a
            // repeated value does not, and the new state is stored before the follow-on plays.
            set
                {
                if (value != _PlayState)
                    {
                    bool wasPlaying = _PlayState == EPlayState.Playing;
                    _PlayState = value;
                    if (wasPlaying && PlayOnCompletion != null)
                        PlayOnCompletion.Play();
                    }
                }
            }

        /// <summary>
        /// Falls back to 1 while the wrapper has no owner.
        /// </summary>
        private float OwnerSpeedMultiplier
            {
            get
                {
                if (Owner != null)
                    return Owner.AnimationSpeedMultiplier;
                return 1.0f;
                }
            }

        /// <summary>
        /// normalizedSpeed is the fraction of the clip per second, so one cycle lasts Clip.length *
        /// DurationMultiplier / owner speed: a 2 s clip with multiplier 1.5 at owner speed 1 gets
        /// 1/3 and ends in 3 s. Skipped without a state or with a zero multiplier, to avoid
        /// dividing by zero.
        /// </summary>
        internal void UpdateAnimationStateTime()
            {
            if (AnimationState && (_DurationMultiplier != 0.0f))
                AnimationState.normalizedSpeed = OwnerSpeedMultiplier / (Clip.length * _DurationMultiplier);
            }

        internal float DurationMultiplier
            {
            get
                {
                return _DurationMultiplier;
                }
            set
                {
                if (_DurationMultiplier != value)
                    {
                    _DurationMultiplier = value;
                    UpdateAnimationStateTime();
                    }
                }
            }

        /// <summary>
        /// Seconds per cycle at owner speed 1. Setting 3 on a 1.5 s clip stores a multiplier of 2;
        /// with no clip the multiplier becomes 1.
        /// </summary>
        public float CycleTime
            {
            get
                {
                return Clip.length * DurationMultiplier;
                }

            set
                {
                if (Clip)
                    DurationMultiplier = value / Clip.length;
                else
                    DurationMultiplier = 1.0f;
                }
            }


        /// <summary>
        /// Reads and writes the live AnimationState, so the state must already have been found by
        /// the constructor or Play.
        /// </summary>
        public float NormalizedTime
            {
            get
                {
                return AnimationState.normalizedTime;
                }
            set
                {
                AnimationState.normalizedTime = value;
                }
            }

        public float DeltaTimeMultiplierForNormalizedTime
            {
            get
                {
                return DurationMultiplier / Clip.length;
                }
            }

        private AnimationWrapper _Owner;
        /// <summary>
        /// Reassigning the same owner returns early, so Setup and Play can run repeatedly without
        /// adding the wrapper to the registry twice.
        /// </summary>
        internal AnimationWrapper Owner
            {
            get
                {
                return _Owner;
                }
            set
                {
                if (_Owner == value)
                    return;
                if (_Owner != null)
                    {
                    _Owner.AnimationStateWrappers.Remove (this);
                    }

                _Owner = value;

                if (_Owner != null)
                    {
                    _Owner.AnimationStateWrappers.Add (this);
                    }
                }
            }

        internal string _PlayName;
        /// <summary>
        /// Built on first use from the clip name with a trailing "_Copy" (5 characters) removed, so
        /// "Walk_Copy" plays as "Walk"; cached once non-empty, null while there is no clip unless
        /// the constructor kept the name it found no state for.
        /// </summary>
        internal string PlayName
            {
            get
                {
                if (_PlayName == null || _PlayName.Length == 0)
                    {
                    if (!Clip)
                        {
                        return null;
                        }
                    _PlayName = Clip.name;

                    if (_PlayName.EndsWith ("_Copy"))
                        {
                        _PlayName = _PlayName.Remove (_PlayName.Length - 5);
                        }
                    }
                return _PlayName;
                }
            }

        /// <summary>
        /// Divides by DurationMultiplier while CycleTime multiplies: a 2 s clip with multiplier 2
        /// gives 1 here and 4 from CycleTime; without a clip it is 1.
        /// </summary>
        internal float Length
            {
            get
                {
                if (Clip)
                    return Clip.length / DurationMultiplier;
                return 1.0f;
                }
            }

        /// <summary>
        /// The state is looked up by exact name first, then with "_Copy" appended, and renamed to
        /// PlayName. A missing state only logs a warning and keeps clipName as PlayName, so Get finds
        /// this wrapper again; Setup then registers the wrapper with a and adds the clip under
        /// PlayName if there is one and it is absent.
        /// </summary>
        internal AnimationStateWrapper (string clipName, float normalizedSpeed, AnimationWrapper a)
            {
            // Runs while AnimationState is still null, so the speed update inside the setter does
            // nothing yet.
            DurationMultiplier = normalizedSpeed;
            AnimationState = a.AnimationToWrap[clipName];
            if (AnimationState == null)
                AnimationState = a.AnimationToWrap[clipName + "_Copy"];

            if (AnimationState)
                {
                Clip = AnimationState.clip;
                // Renaming lets a "_Copy" state be found under the stripped name that Play and
                // CrossFade use.
                AnimationState.name = PlayName;
                }
            else
                {
                Debug.LogWarning ("No clip found for " + clipName);
                _PlayName = clipName;
                }

            if (a != null)
                a.Setup (this);

            // Setup has already assigned a, so the Owner setter returns early here.
            Owner = a;

            }

        /// <summary>
        /// Moving the wrapper into owner's registry first means that owner's PassTime and FinishAll
        /// track it.
        /// </summary>
        internal void Play (AnimationWrapper owner)
            {
            Owner = owner;
            Play();
            }

        internal bool IsPlaying
            {
            get
                {
                return PlayState == EPlayState.Playing;
                }
            }

        /// <summary>
        /// FinishAll marks this and every other Playing state Finished, which starts their
        /// follow-ons, and then this one cross-fades in and is Playing again.
        /// </summary>
        internal void FinishOthersAndPlay()
            {
            Owner.FinishAll();
            Play();
            }

        internal void Setup (AnimationWrapper owner)
            {
            Owner = owner;
            if (Clip && !Owner.AnimationToWrap[PlayName])
                {
                Owner.AnimationToWrap.AddClip (Clip, PlayName);
                }
            }

        /// <summary>
        /// The clip is added on demand under PlayName; without a clip nothing plays. Once and
        /// Default become ClampForever so the state stays enabled and normalizedTime runs past 1,
        /// which PassTime uses to detect the end.
        /// </summary>
        internal void Play()
            {
            if (!Clip)
                return;
            if (!Owner.AnimationToWrap[PlayName])
                {
                Owner.AnimationToWrap.AddClip (Clip, PlayName);
                }
            AnimationState = Owner.AnimationToWrap[PlayName];

            // Layer and blend mode are re-applied on every play, so edits to these fields take
            // effect at the next Play.
            AnimationState.layer = Layer;
            AnimationState.blendMode = BlendMode;

            if (AnimationState.wrapMode == WrapMode.Once || AnimationState.wrapMode == WrapMode.Default)
                {
                AnimationState.wrapMode = WrapMode.ClampForever;
                }

            // StopSameLayer fades out other states on the same layer only; states on other layers
            // keep playing and keep their PlayState.
            Owner.AnimationToWrap.CrossFade (PlayName, CrossFadeTime, PlayMode.StopSameLayer);
            // Applies normalizedSpeed to the state fetched above from the owner's current
            // multiplier and DurationMultiplier.
            UpdateAnimationStateTime();
            // Setting Playing never starts PlayOnCompletion: an already Playing state sees no
            // change in the setter.
            PlayState = EPlayState.Playing;
            }

        /// <summary>
        /// Yields each frame until the play state leaves Playing, which happens through PassTime,
        /// FinishAll or a direct assignment, so the owner's PassTime must keep being called.
        /// </summary>
        internal IEnumerator PlayCoroutine()
            {
            Play();
            while (PlayState == EPlayState.Playing)
                yield return 1; // keepalive
            }

        /// <summary>
        /// Past normalizedTime 1, only a Playing Once or Default clip becomes Finished; at or below
        /// 1, a disabled state, for example one stopped by another state's cross-fade, becomes
        /// Finished.
        /// </summary>
        internal void PassTime (float time)
            {
            if (AnimationState != null)
                {
                if (AnimationState.normalizedTime > 1.0f)
                    {
                    if (PlayState == EPlayState.Playing && FinishAtEnd)
                        {
                        PlayState = EPlayState.Finished;
                        }
                    }
                else
                    {
                    if (!AnimationState.enabled)
                        PlayState = EPlayState.Finished;
                    }
                }
            }

        internal delegate float GetTransitionWeight (AnimationStateWrapper wrapper, float LinearWeight);
        internal GetTransitionWeight DelegateGetTransitionWeightIn;
        internal GetTransitionWeight DelegateGetTransitionWeightOut;
        }

    /// <summary>
    /// Linear search by PlayName. On a miss the new wrapper's constructor registers it with this
    /// owner, so the next Get with that name finds it even when no state exists.
    /// </summary>
    internal AnimationStateWrapper Get (String clipName)
        {
        foreach (AnimationStateWrapper animationStateWrapper in AnimationStateWrappers)
            {
            if (animationStateWrapper.PlayName == clipName)
                {
                return animationStateWrapper;
                }
            }

        return new AnimationStateWrapper (clipName, 1.0f, this);
        }

    /// <summary>
    /// Matches by clip reference; on a miss the constructor resolves clip.name against the
    /// Animation component's states, so a clip not yet on the component gives a wrapper with no
    /// clip.
    /// </summary>
    internal AnimationStateWrapper Get (AnimationClip clip)
        {
        foreach (AnimationStateWrapper animationStateWrapper in AnimationStateWrappers)
            {
            if (animationStateWrapper.Clip == clip)
                {
                return animationStateWrapper;
                }
            }

        return new AnimationStateWrapper (clip.name, 1.0f, this);
        }

    /// <summary>
    /// Each state marked Finished starts its follow-on inside this loop, and a follow-on that sits
    /// later in the list is then finished in the same pass; the AnimationStates themselves are not
    /// stopped.
    /// </summary>
    internal void FinishAll()
        {
        foreach (AnimationStateWrapper animationStateWrapper in AnimationStateWrappers)
            {
            if (animationStateWrapper.PlayState == AnimationStateWrapper.EPlayState.Playing)
                {
                animationStateWrapper.PlayState = AnimationStateWrapper.EPlayState.Finished;
                }
            }
        }

    /// <summary>
    /// The speed is stored as DurationMultiplier, so 2 makes a cycle last twice the clip length.
    /// </summary>
    internal AnimationStateWrapper Get (String clipName, float speed)
        {
        AnimationStateWrapper a = Get (clipName);
        a.DurationMultiplier = speed;
        return a;
        }

    /// <summary>
    /// States without an AnimationState are skipped; they get their speed when Play fetches their
    /// state.
    /// </summary>
    internal void UpdateAnimationSpeeds()
        {
        foreach (AnimationStateWrapper animationStateWrapper in AnimationStateWrappers)
            {
            if (animationStateWrapper.AnimationState != null)
                {
                animationStateWrapper.UpdateAnimationStateTime();
                }
            }
        }

    /// <summary>
    /// Returns how many registered states are still Playing after each has checked its end;
    /// AnimationManager treats 0 as all done.
    /// </summary>
    public int PassTime (float timeToPass)
        {
        int stillPlaying = 0;
        foreach (AnimationStateWrapper animationStateWrapper in AnimationStateWrappers)
            {
            animationStateWrapper.PassTime (timeToPass);
            if (animationStateWrapper.IsPlaying)
                stillPlaying++;
            }
        return stillPlaying;
        }

    /// <summary>
    /// Setup registers the wrapper and adds its clip under PlayName before Play cross-fades to it.
    /// </summary>
    public void Play (AnimationStateWrapper animation)
        {
        animation.Setup (this);
        animation.Play();
        }

    public void Setup (AnimationStateWrapper animation)
        {
        animation.Setup (this);
        }

    /// <summary>
    /// Looks up by the clip's name, not the clip reference, so a registered wrapper whose PlayName
    /// equals that name is reused.
    /// </summary>
    public void Play (AnimationClip animation)
        {
        AnimationStateWrapper a = Get (animation.name);
        Play (a);
        }

    public void Play (string animation)
        {
        AnimationStateWrapper a = Get (animation);

        Play (a);
        }
    }

[RequireComponent(typeof(Animation))]
[AddComponentMenu ("Custom Scripts/Animation Manager")]
public class AnimationManager : LandaVel.AdvancedMonoBehavior
    {
    /// <summary>
    /// When set, only the first valid PlayImmediately entry plays at start, and each later one is
    /// registered as the previous entry's PlayOnCompletion.
    /// </summary>
    public bool PlayInSequence = false;
    /// <summary>
    /// Destroys the GameObject in the first Update where PassTime counts no Playing state, even if
    /// the default clip was started in that same frame.
    /// </summary>
    public bool DestroyGOWhenAnimsComplete;
    /// <summary>
    /// Seconds to hold playback at speed 0; Update counts it down to 0.
    /// </summary>
    public float PauseTime;
    /// <summary>
    /// Played whenever no state is Playing; Update reads its Length, so it must not be null.
    /// </summary>
    public string DefaultAnimationName;
    private bool Started;

    AnimationWrapper _Wrapper = new AnimationWrapper();
    /// <summary>
    /// Reading it runs AssureStarted, so a caller that arrives before Start still sees the registry
    /// filled.
    /// </summary>
    internal AnimationWrapper Wrapper
        {
        get
            {
            AssureStarted();
            return _Wrapper;
            }
        }

    /// <summary>
    /// Serialized entries; entries that are null or have no clip are skipped by AssureStarted.
    /// </summary>
    public AnimationWrapper.AnimationStateWrapper[] PlayImmediately = new AnimationWrapper.AnimationStateWrapper[1];
    public AnimationWrapper.AnimationStateWrapper[] Animations = new AnimationWrapper.AnimationStateWrapper[1];

    /// <summary>
    /// Binds the wrapper to the Animation component that RequireComponent guarantees; AssureStarted
    /// plays and registers clips through it, so this has to run first.
    /// </summary>
    void Awake()
        {
        _Wrapper.AnimationToWrap = animation;
        }

    /// <summary>
    /// Does its work once, from Start or from the first Wrapper access, whichever comes first.
    /// </summary>
    void AssureStarted()
        {
        if (!Started)
            {
            Started = true;

            AnimationWrapper.AnimationStateWrapper previousAnimation = null;

            // animations we will play
            foreach (AnimationWrapper.AnimationStateWrapper animation in PlayImmediately)
                {
                if (animation != null && animation.Clip != null)
                    {
                    // Zero means unset; setting 1 before Setup or Play keeps the clip's own length
                    // and lets the first speed update apply.
                    if (animation.DurationMultiplier == 0.0f)
                    animation.DurationMultiplier = 1.0f;
                    // With PlayInSequence and entries A, B and C, A plays, B becomes A's follow-on
                    // and C becomes B's. Without it all three play in order, and on a shared layer
                    // each cross-fade stops the one before.
                    if (PlayInSequence && previousAnimation != null)
                        {
                        _Wrapper.Setup (animation);
                        previousAnimation.PlayOnCompletion = animation;
                        }
                    else
                        {
                        _Wrapper.Play (animation);
                        }

                    // Only valid entries become previousAnimation, so skipped entries do not break
                    // the chain.
                    previousAnimation = animation;
                    }
                }

            // supporting animations
            foreach (AnimationWrapper.AnimationStateWrapper animation in Animations)
                {
                if (animation != null && animation.Clip != null)
                    {
                    if (animation.DurationMultiplier == 0.0f)
                    animation.DurationMultiplier = 1.0f;
                    // Supporting entries are only registered and their clips added; they play
                    // later through Play or Get.
                    _Wrapper.Setup (animation);
                    }
                }
            }
        }

    float LastAnimationSpeedMultiplier = 1.0f;
    /// <summary>
    /// Copied into the wrapper each Update while not paused; 2 plays every state twice as fast.
    /// </summary>
    public float AnimationSpeedMultiplier = 1.0f;

    void Start()
        {
        AssureStarted();
        }

    void Update()
        {

        if (PauseTime > 0.0f)
            {
            // Clamping stops the countdown at 0: with 0.05 s left and a 0.1 s frame it becomes 0,
            // and the next Update restores AnimationSpeedMultiplier.
            PauseTime = Mathf.Clamp (PauseTime - Time.deltaTime, 0.0f, PauseTime);
            _Wrapper.AnimationSpeedMultiplier = 0;
            }
        else
            {
            // Assigns only a differing value; a change re-applies speed to every registered state.
            if (_Wrapper.AnimationSpeedMultiplier != AnimationSpeedMultiplier)
                {
                _Wrapper.AnimationSpeedMultiplier = AnimationSpeedMultiplier;
                }
            }

        // Goes through Wrapper, so this call also runs AssureStarted if Start has not yet done so.
        int maxPlaying = Wrapper.PassTime (Time.deltaTime);
        // The count is taken before the default clip starts, so maxPlaying is still 0 for the
        // destroy check below.
        if (maxPlaying == 0 && DefaultAnimationName.Length > 0)
            {
            _Wrapper.Play (DefaultAnimationName);
            }

        if (DestroyGOWhenAnimsComplete && (maxPlaying == 0))
            {
            Destroy (gameObject);
            }
        }

    }
