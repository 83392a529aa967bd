/*
 * Eases a float toward a target passed on each call, with a step that grows with the remaining
 * distance.
 */
using UnityEngine;

namespace LandaVel
{
    public class SlideToTarget
    {
        // Variables
        float LastUpdateTime;
        int LastUpdateFrame;
        float CurrentValue;

        public float SlidePerTime = 1f;
        public float SlidePerRemainingDistance = 1f;
        public float TimePassageMultiplier = 1f;

        // Variables

        // Methods


        float PopTimeToPass()
        {
            if (LastUpdateFrame == Time.frameCount)
                return 0f;
            float Normal = Time.time - LastUpdateTime;
            LastUpdateTime = Time.time;

            if (LastUpdateFrame == Time.frameCount - 1)
                return Time.deltaTime;

            return Normal;
        }
        internal float Get(float target)
        {

            float PassageOfTime = PopTimeToPass() * TimePassageMultiplier;

            // Step = (SlidePerTime + SlidePerRemainingDistance × distance) × elapsed ×
            // TimePassageMultiplier. With the default settings, a value of 0, a target of 10 and
            // 0.1 s elapsed, the step is 1.1. Elapsed time is Time.time since the previous call,
            // so a second call in the same frame usually gets no step.
            CurrentValue = AdvancedMonoBehavior.SlideTowards(CurrentValue, target
                , (SlidePerTime + SlidePerRemainingDistance * Mathf.Abs(CurrentValue - target)) * PassageOfTime);

            return CurrentValue;
        }

        // Methods
    }
}
