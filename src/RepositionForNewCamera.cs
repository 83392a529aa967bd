/*
 * Each LateUpdate, places this object at the screen point where Camera.main sees its parent,
 * re-projected through the HUD camera, and turns its forward axis toward that camera.
 */
using UnityEngine;


using LandaVel;

[AddComponentMenu("Harlow Scripts/RepositionForNewCamera")]
public class RepositionForNewCamera : AdvancedMonoBehavior
{
    public enum ECameraToUse
    {
        HUDCamera,

    }
    public ECameraToUse CameraToUse;
    void LateUpdate()
    {
        Camera newCam = GameManager.Singleton.HUDCamera.camera;
        if (newCam)
        {
            Vector3 v = Camera.main.WorldToScreenPoint(transform.parent.position);
            transform.position = newCam.camera.ScreenToWorldPoint(v);
            transform.rotation = Quaternion.LookRotation(newCam.transform.position - transform.position);
        }
    }
}
