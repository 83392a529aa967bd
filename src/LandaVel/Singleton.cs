/*
 * Finds and caches one MonoBehaviour of type T, either by a required name or as any object of that
 * type, and hands it out through an implicit conversion. Lookup runs at most once per frame. With
 * a positive attempt limit, lookup stops after that many failed searches and logs a single
 * warning. Each instance registers itself in Global.AllSingletons.
 */
using System;
using UnityEngine;

namespace LandaVel
{
	public class Singleton<T>
		where T : MonoBehaviour
	{
        private T _Singleton;
        internal int AttemptsBeforeQuiting;
        internal int CheckCount;
        private int LastFrameCheck = -1;
        private bool FailureReported;
        internal string RequiredName;


        public Singleton()
        {
            Init();
        }
        public Singleton(string autoCreateName)
        {
            RequiredName = autoCreateName;
			// Creates the GameObject with a T attached right away, so the first lookup by this
			// name can succeed.
			new GameObject(autoCreateName, new Type[] { typeof(T) });
            Init();
        }



        public Singleton(int framesBeforeQuiting, string requiredName)
        {
            // Init runs first because it sets the attempt limit to 50, which the next line then
            // overrides.
            Init();
            AttemptsBeforeQuiting = framesBeforeQuiting;
            RequiredName = requiredName;
        }
        void Reset()
        {
            _Singleton = null;
            CheckCount = 0;
            LastFrameCheck = -1;
            Debug.Log("Cleared singleton for " + typeof(T));
        }



        private T AssureSingleton()
        {
            if (_Singleton)
                return _Singleton;
            // A destroyed object is dropped here so that it is never handed out.
            _Singleton = null;
            if (LastFrameCheck == Global.FramesSinceLevelLoaded)
                return null;
            LastFrameCheck = Global.FramesSinceLevelLoaded;

            if (_Singleton == null)
            {
                if (AttemptsBeforeQuiting > 0)
                {
                    // With the default limit of 50, searches run while CheckCount is 0 to 50, so
                    // 51 searches, after which null is returned without searching. A limit of 0 or
                    // less never stops searching. The count is not reset on success, so failures
                    // after a found object is destroyed add to the earlier ones.
                    if (CheckCount > AttemptsBeforeQuiting)
                    {
                        if (!FailureReported)
                        {
                            FailureReported = true;
                            Debug.LogWarning("Failed to find singleton for type " + typeof(T));
                        }

                        return null;
                    }
                    else
                        FailureReported = false;

                }
            }

            if (RequiredName != null)
                _Singleton = AdvancedMonoBehavior.GetByName<T>(RequiredName);
            else
                _Singleton = (T)GameObject.FindObjectOfType(typeof(T));

            CheckCount++;

            return _Singleton;
        }

        private void Init()
        {
            AttemptsBeforeQuiting = 50;
            Global.AllSingletons.Add(this);
        }


        public static implicit operator T(Singleton<T> t)
        {
            return t.AssureSingleton();
        }
        // Methods
    }
}
