using UnityEngine;
using LandaVel;

//Create a separate glow camera for the scene.  It will extract the current scene and place it into a texture
//which will be passed to the appropriate glow shaders to create a glow.  Put it in a gameObject that has a component
//that implements "OnPostDetectEdges"


[RequireComponent (typeof(Camera))]

	[ExecuteInEditMode]
		[AddComponentMenu("Studio Scripts/Glow Camera")]
public
	class GlowCamera : AdvancedMonoBehavior
{
	private int		Frame=0;
	private int StartCullingMask;
	
	void Start() {
		StartCullingMask = camera.cullingMask;
	}
	
	void LateUpdate() {
		UpdateFromMaster();
	}

	void UpdateFromMaster() {
		// The parent must carry a Camera. Its view settings are copied each LateUpdate so the glow
		// render lines up with it.
		Camera master = transform.parent.camera;
		if (master) {
			camera.aspect = master.aspect;
			camera.fieldOfView = master.fieldOfView;
			camera.nearClipPlane = master.nearClipPlane;
			camera.farClipPlane = master.farClipPlane;
		}
	}
	
	
	

	
	void OnPostDetectEdges()
	{
		// Renders at most once per frame, even if OnPostDetectEdges is called several times.
		if (Frame != Time.frameCount) {
			camera.cullingMask = 1 << LayerMask.NameToLayer("Glow");
			Frame = Time.frameCount;
			camera.Render();
			// Restores the mask captured in Start so normal culling is unchanged after the glow
			// pass.
			camera.cullingMask = StartCullingMask;
		}
	}
}
