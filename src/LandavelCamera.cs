/*
 * In play mode, when SetupForwardRendererTransparencyHack is set, splits this camera into two. A
 * cloned child camera draws every layer except "FinalTransparency" first. This camera then draws
 * only that layer on top, clearing depth but keeping the clone's colour. Start builds the clone
 * once, and LateUpdate keeps the clone's field of view and clip planes equal to this camera's
 * every frame.
 */
using LandaVel;
using System.Collections.Generic;
using UnityEngine;
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Harlow Scripts/Landavel Camera")]
[ExecuteInEditMode]
public class LandavelCamera : LandaVel.AdvancedMonoBehavior
{
    public bool SetupForwardRendererTransparencyHack;
    List<Camera> SlaveCams = new List<Camera>();
    void Start()
    {
        
        if (Application.isPlaying && SlaveCams.Count == 0 && SetupForwardRendererTransparencyHack)
        {

            var cam = (GameObject)GameObject.Instantiate(gameObject);
            // Children are detached before Destroy because Destroy is deferred to the end of the
            // frame; without unparenting, childCount would not fall and the loop would not end.
            while (cam.transform.childCount > 0) {
                var t = cam.transform.GetChild(0);
                t.parent = null;
                Destroy(t.gameObject);
            }
            camera.clearFlags = CameraClearFlags.Depth;
            cam.camera.clearFlags =CameraClearFlags.SolidColor;
            cam.transform.parent = this.transform;
            cam.transform.localPosition = new Vector3(0, 0, 0);
            cam.transform.localRotation = new Quaternion();
            cam.transform.localScale = new Vector3(1, 1, 1);

            DestroyIfPresent(cam.GetComponent<AudioListener>());
            DestroyIfPresent(cam.GetComponent<GUILayer>());
            DestroyIfPresent(cam.GetComponent<REPostProcessorEffect>());
            DestroyIfPresent(cam.GetComponent("BloomAndFlares"));




            SlaveCams.Add(cam.camera);
            // One lower depth makes the clone render before this camera.
            cam.camera.depth =camera.depth-1;
            camera.cullingMask = 0;
            cam.name = "InitialGeometryCamera";
            // Clearing the copied tag keeps the clone from being found by tag, e.g. as
            // Camera.main.
            cam.tag = "Untagged";
            // The mask is zeroed first, so the XOR leaves exactly the "FinalTransparency" bit set.
            camera.cullingMask = camera.cullingMask ^ (1 << LayerMask.NameToLayer("FinalTransparency"));
            cam.camera.cullingMask = cam.camera.cullingMask & ~(1 << LayerMask.NameToLayer("FinalTransparency"));


            // remove the effect layers too
            if (cam.GetComponent("FlareLayer"))
            {
                GameObject.Destroy(cam.GetComponent("FlareLayer"));
            }

            if (cam.GetComponent("GUILayer"))
            {
                GameObject.Destroy(cam.GetComponent("GUILayer"));
            }

            // try disabling the image effects on the dupe
            foreach (ImageEffectBase e in cam.GetComponents<ImageEffectBase>())
            {
                Debug.Log(e.GetType());
                // The edge-detect effect stays enabled on the clone, and the next loop turns it
                // off on this object, so it runs in the geometry pass.
                if (e.GetType().Name == "RobsEdgeDetectEffectNormals")
                {
                    continue;
                }
                e.enabled = false;
            }

            // disable the effect on the parent too
            foreach (MonoBehaviour m in GetComponents<MonoBehaviour>())
            {
                Debug.Log(m.GetType());
                if (m.GetType().Name == "RobsEdgeDetectEffectNormals")
                {
                    m.enabled = false;
                }
            }
            // remove this component from the dupe lest we loop forever
            GameObject.Destroy(cam.GetComponent<LandavelCamera>());

        }
        
    }
    void LateUpdate()
    {
        foreach (var cam in SlaveCams)
        {
            cam.fov = camera.fov;
            cam.farClipPlane = camera.farClipPlane;
            cam.nearClipPlane = camera.nearClipPlane;
        }
    }
}
