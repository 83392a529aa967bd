/*
 * Three wrappers that fall back to a default value. The first returns a reset value once a set
 * number of frames have passed since the last write, and the second does the same after a span of
 * real time. The third decays toward its default by the real time that has passed, applied on each
 * read, and callers can slide or snap it toward a target. Each wrapper converts implicitly to its
 * value, and the reset or decay is only worked out when the value is read. PolledBoolean builds a
 * repeating timer on the float version of the decaying value.
 */
using UnityEngine;

namespace LandaVel
{
    //
    // Frame Reset Value
    //

    public class AutoFrameResetValue<T> 
    {
        // Variables
        protected T _Value;
        /// <summary>
        /// Starts at 0, so before any write the getter returns default(T) in frames below
        /// ResetFrameDifference and ResetValue after that.
        /// </summary>
        protected int LastFrameSet;

        public T ResetValue;
        public int ResetFrameDifference = 2;
        // Variables

        // Methods
        public AutoFrameResetValue(T resetValue)
        {
            ResetValue = resetValue;
        }
        public T Value
        {
            get
            {
                // With ResetFrameDifference 2, a value written in frame 10 is read back in frames
                // 10 and 11, and ResetValue is returned from frame 12 on.
                if ((Time.frameCount - LastFrameSet >= ResetFrameDifference))
                    return ResetValue;
                else
                    return _Value;
            }
            set
            {
                _Value = value;
                LastFrameSet = Time.frameCount;
            }
        }
        public static implicit operator T(AutoFrameResetValue<T> t)
        {
            return t.Value;
        }
        // Methods
    }
    //
    // Time Reset Value
    //

    public class AutoTimeResetValue<T>
    {
        // Variables
        protected T _Value;
        /// <summary>
        /// Starts at 0, so until the first write the reset value is returned once
        /// ResetTimeDifference real seconds have passed since startup.
        /// </summary>
        protected float LastTimeSet;

        public T ResetValue;
        /// <summary>
        /// In real-time seconds, not frames.
        /// </summary>
        public float ResetTimeDifference;
        // Variables

        // Methods
        public AutoTimeResetValue(T resetValue, float resetTime)
        {
            ResetValue = resetValue;
            ResetTimeDifference = resetTime;
        }
        public T Value
        {
            get
            {
                if ((Time.realtimeSinceStartup - LastTimeSet >= ResetTimeDifference))
                    return ResetValue;
                else
                    return _Value;
            }
            set
            {
                _Value = value;
                LastTimeSet = Time.realtimeSinceStartup;
            }
        }
        public static implicit operator T(AutoTimeResetValue<T> t)
        {
            return t.Value;
        }


        // Methods
    }

    //
    // Slide And Decay
    //

    public abstract class AutoSlideAndDecayValue<T>
    {
        // Variables
        protected T _Value;

        /// <summary>
        /// Real time up to which decay has already been applied; both the setter and
        /// PopTimeToProcess move it forward.
        /// </summary>
        protected float LastTimeSet;
        public T DefaultValue;
        public T SlideToDefaultRate;
        public T SlideToTargetRate;
        /// <summary>
        /// Frame of the last SlideTowardsThisFrame or SnapTo call; decay toward the default is held
        /// off in that frame and the next one.
        /// </summary>
        int LastFrameWithChanges;
        public bool DiscardFrameFollowingChanges = true;
        float LocalTime
        {
            get
            {
                return Time.realtimeSinceStartup;
            }
        }
        /// <summary>
        /// Consumes the real time since LastTimeSet and applies that much decay toward
        /// DefaultValue. If a slide or snap happened in this frame or the previous one, the time is
        /// still consumed but its decay is dropped for good, not deferred. Example: a slide in
        /// frame 10 blocks decay on reads in frames 10 and 11, and a read in frame 12 decays only
        /// for the time since the previous read.
        /// </summary>
        float PopTimeToProcess()
        {

            float time = 0f;

            if (LocalTime - LastTimeSet > 0)
            {
                time = LocalTime - LastTimeSet;
                LastTimeSet = LocalTime;
            }

            if ((DiscardFrameFollowingChanges)
                &&
                (Time.frameCount - LastFrameWithChanges <= 1))
                return time;

            SlideTowards(ref _Value, DefaultValue, SlideToDefaultRate, time);

            return time;

        }

        // Variables


        //Methods
        public AutoSlideAndDecayValue(T defaultValue, T slideToDefaultRate, T slideToTargetRate)
        {
            _Value = defaultValue;
            DefaultValue = defaultValue;
            SlideToDefaultRate = slideToDefaultRate;
            SlideToTargetRate = slideToTargetRate;
        }

        public T Value
        {
            get
            {
                PopTimeToProcess();
                return _Value;
            }
            set
            {

                // Writing restarts the decay clock but leaves LastFrameWithChanges alone, so decay
                // resumes on the next read unless a slide or snap was recent.
                _Value = value;
                LastTimeSet = Time.realtimeSinceStartup;
            }
        }
        abstract protected void SlideTowards(ref T value, T target, T rate, float timePassed);

        internal void SlideTowardsThisFrame(T targetValue)
        {
            // Reading Value applies any decay still pending, so the slide toward the target starts
            // from the decayed value.
            T OldValue = this.Value;
            PopTimeToProcess();
            LastFrameWithChanges = Time.frameCount;
            // The time handed to SlideTowards here is Global.RealtimePassedThisFrame, not the gap
            // tracked in LastTimeSet.
            SlideTowards(ref _Value, targetValue, SlideToTargetRate, Global.RealtimePassedThisFrame);

        }
        internal void SnapTo(T targetValue)
        {
            // The read consumes the time that has passed so far, so that time is not later applied
            // as decay to the snapped value.
            T OldValue = this.Value;
            LastFrameWithChanges = Time.frameCount;
            _Value = targetValue;
        }

        public static implicit operator T(AutoSlideAndDecayValue<T> t)
        {
            return t.Value;
        }
    }
    public class AutoSlideAndDecayFloat : AutoSlideAndDecayValue<float>
    {
        public AutoSlideAndDecayFloat(float defaultValue, float slideToDefaultRate, float slideToTargetRate)
            :
            base(defaultValue, slideToDefaultRate, slideToTargetRate)
        {;}
        /// <summary>
        /// The float version hands rate × seconds to AdvancedMonoBehavior.SlideTowards as the step,
        /// so a rate of 0.5 over 0.2 s gives a step of 0.1.
        /// </summary>
        protected override void SlideTowards(ref float value, float target, float rate, float timePassed)
        {
            value = AdvancedMonoBehavior.SlideTowards(value, target, rate * timePassed);
        }
    }
    public class PolledBoolean
    {
        /// <summary>
        /// The timer starts at 0, so the first conversion to bool returns true.
        /// </summary>
        AutoSlideAndDecayFloat timer = new AutoSlideAndDecayFloat(0f, 0f, 0.1f);
        public PolledBoolean(float durration)
        {
            Durration = durration;
        }
        /// <summary>
        /// The duration is stored as the inverse of the decay rate. A duration of 2 sets
        /// SlideToDefaultRate to 0.5, so each real second gives a step of 0.5 from 1 toward 0.
        /// </summary>
        public float Durration
        {
            get
            {
                return 1 / timer.SlideToDefaultRate;
            }
            set
            {
                timer.SlideToDefaultRate = 1 / value;
            }
        }
        public void ResetTime()
        { timer.Value = 1f; }
        public void ExpendTime()
        { timer.Value = 0f; }
        public float NormalizedTimeRemaining
        {
            get
            {
                return timer.Value;
            }
            set
            {
                timer.Value = value;
            }
        }
        /// <summary>
        /// Polling is what rearms the timer: a true result refills it to 1, so with frequent polls
        /// the next true waits for the timer to decay back to 0. ExpendTime makes the next poll
        /// true, and ResetTime restarts the wait.
        /// </summary>
        public static implicit operator bool(PolledBoolean t)
        {
            if (t.timer.Value <= 0f)
            {
                t.timer.Value = 1f;
                return true;
            }
            return false;
        }
    }
}
