// Stand-ins for outside camera and explosion effect packages: a post-processor with bloom, the image-effect base class
// and the detonator's component. Nothing is drawn; they hold the settings the game reads and writes.
using UnityEngine;

public class REPostProcessorEffect : MonoBehaviour
{
	public float BloomCombineIntensityMultiply = 1;
}

public class ImageEffectBase : MonoBehaviour
{
}

public class DetonatorComponent : MonoBehaviour
{
	public float size = 1;
}
