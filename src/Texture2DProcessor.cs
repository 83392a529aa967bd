/*
 * Base for components that regenerate a texture: while UpdateNeeded is set, Update clears it and
 * calls Validate, which subclasses override.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("LandaVel/Texture2DProcessor")]
public class Texture2DProcessor : MonoBehaviour
{
    public Texture2D TargetImage;
    public bool UpdateNeeded = true;

    protected virtual bool IsGenerator
    {
        get
        {
            return false;
        }
    }
    protected virtual bool IsFilter
    {
        get
        {
            return false;
        }
    }
    void Start()
    {
    }
    void Update()
    {
        if (UpdateNeeded)
        {
            InternalUpdateImage();
        }
    }
    void InternalUpdateImage()
    {
        // The flag is cleared before Validate, so a Validate that sets it again runs once more on
        // the next frame.
        UpdateNeeded = false;
        Validate();
    }
    public virtual void Validate()
    {
    }
}
