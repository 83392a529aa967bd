// Stand-in for an outside camera image effect that detects edges along the normals and then tells the cameras beside it
// (a glow camera) by OnPostDetectEdges. Nothing is drawn; its pass ends each frame in LateUpdate.
using UnityEngine;

public class RobsEdgeDetectEffectNormals : ImageEffectBase
{
	void LateUpdate()
	{
		// A split camera's geometry clone sits under the camera it was made from, beside the glow camera.
		(transform.parent ? transform.parent : transform).BroadcastMessage("OnPostDetectEdges", SendMessageOptions.DontRequireReceiver);
	}
}
