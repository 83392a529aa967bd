/*
 * Creates content for this object once: either a copy of a prefab, placed under a named descendant
 * when one is given, or an additively loaded scene. Creation runs on Awake when InstantiateOnAwake
 * is set, or when a per-frame counter reaches DelayBeforeSceneInstantiate. Instantiated guards
 * against repeats, and ShouldHaltLoad reports whether a required scene has not finished streaming.
 */
using UnityEngine;


using LandaVel;
using System.IO.Compression;
using System.Security.Cryptography;

public class AutoInstantiateToAnchor : LandaVel.AdvancedMonoBehavior
{
    public string DescendantToAttachTo;
    public GameObject ObjectToInstantiate;
    public string SceneToInstantiate;
    internal GameObject InstantiatedObject;

    /// <summary>
    /// Number of Update calls to wait before instantiating; 0 means the first Update.
    /// </summary>
    public int DelayBeforeSceneInstantiate = 0;
    bool Instantiated;

    public bool InstantiateOnAwake;
    public string ForcedName;
    public bool RequiredForLoad = true;
    public bool KeepTryingToInstantiate = false;

    void Awake()
    {
        if (InstantiateOnAwake)
        AssureInstantiated();
    }
    int Count = 0;

    void Start()
    {

    }

    void Update()
    {
        // Equality fires once, at the delay; KeepTryingToInstantiate retries on every later frame
        // until Instantiated is set.
        if (Count == DelayBeforeSceneInstantiate)
            AssureInstantiated();

        if (KeepTryingToInstantiate && Count > DelayBeforeSceneInstantiate)
            AssureInstantiated();

        Count ++;
    }

    internal void AssureInstantiated()
    {

        if (Instantiated)
        {
            return;
        }

        Transform tr = Global.FindDescendant (transform, DescendantToAttachTo);
        // Falls back to this object when the descendant is not found.
        GameObject go = tr ? tr.gameObject : gameObject;

        if (ObjectToInstantiate)
        {
            if (DescendantToAttachTo != null || go != null)
            {

                InstantiatedObject = (GameObject)Instantiate (ObjectToInstantiate);
                if (DescendantToAttachTo != null)
                {
                    InstantiatedObject.transform.parent = go.transform;
                    // The prefab's own world position and rotation become local values, so its
                    // placement is kept relative to the anchor.
                    InstantiatedObject.transform.localPosition = ObjectToInstantiate.transform.position;
                    InstantiatedObject.transform.localRotation = ObjectToInstantiate.transform.rotation;
                }
                InstantiatedObject.name = ObjectToInstantiate.name;
                Instantiated = true;
            }
            else
            {
                Debug.LogError ("Could not find " + DescendantToAttachTo);
            }
        }

        // A scene loads only if no prefab was created, and a name of one character or fewer counts
        // as none.
        if (SceneToInstantiate.Length > 1 && !Instantiated)
        {
            Debug.Log ("Instantiated scene " + SceneToInstantiate + " count=" + Count);
            Global.LoadLevelAdditive (SceneToInstantiate);
            Instantiated = true;
        }

        if (!Instantiated)
        {
            return;
        }

        // Renames only a created object, not a loaded scene.
        if (ForcedName.Length > 0 && InstantiatedObject)
        {
            InstantiatedObject.name = ForcedName;
        }
    }

    internal float LoadProgress

    {
        get
        {
            if (SceneToInstantiate.Length > 1)
            {
                // Streaming progress runs from 0 to 1; without a scene name the load counts as
                // complete.
                return Application.GetStreamProgressForLevel (SceneToInstantiate);
            }
            else
            {
                return 1;
            }
        }
    }

    internal bool ReadyToLoad
    {
        get
        {
            return (LoadProgress >= 1);
        }
    }

    /// <summary>
    /// True while a required scene is still streaming; a scene that is not required never halts the
    /// load.
    /// </summary>
    internal bool ShouldHaltLoad
    {
        get
        {
            if (!ReadyToLoad && RequiredForLoad)
            {
                return true;
            }

            return false;
        }
    }


}
