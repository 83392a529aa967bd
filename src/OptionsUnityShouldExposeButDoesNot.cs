/*
 * Applies render queue settings to the materials of this object and its child renderers, and
 * starts movie textures on them, from LateUpdate in both edit and play mode. Every step waits
 * until FramesPassed exceeds UpdateDelayForUnityBugFix. After that, render queues are written once
 * per instance, guarded by RenderQueueSet, and movies are started once, after more than ten frames
 * in play mode.
 */
using LandaVel;
using UnityEngine;

[ExecuteInEditMode()]
[AddComponentMenu("Studio Scripts/Options Unity should expose but does not")]
public class OptionsUnityShouldExposeButDoesNot : AdvancedMonoBehavior
{
	public int RenderQueueOffset;
	[Tooltip("When > 0, this overrides the RenderQueueOffset and sets renderer to RenderQueue absolutely")]
	public int RenderQueueAbsolute;
	/// <summary>
	/// Object's renderqueue will be modified by - transform.position.z * RenderQueueOffsetZMultiplier
	/// </summary>
	[Tooltip("Object's renderqueue will be modified by - transform.position.z * RenderQueueOffsetZMultiplier")]
	public float RenderQueueOffsetZMultiplier;

	public MovieTexture[] TexturesToPlay;
	public bool LoopMovies;
	public bool AlwaysUseSharedMaterials;

	bool MoviesStarted;
	bool RenderQueueSet;

	int FramesPassed;

	[Tooltip("Only overridden for the Unity Bug fix (adds frames to waitTime when != zero)")]
	public int UpdateDelayForUnityBugFix;

	void Start()
	{
	}
	void LateUpdate()
	{
		FramesPassed++;
		if (FramesPassed <= UpdateDelayForUnityBugFix) { return; }
		// Edit mode passes useShared so the material assets themselves change rather than
		// per-renderer copies; the RenderQueueSet guard inside still limits this to one pass per
		// instance.
		if (Application.isEditor && !Application.isPlaying)
		{
			UpdateRenderQueue(true);
		}
		else if (!RenderQueueSet)
		{
			UpdateRenderQueue(false);
		}

		//starts playing movies after waiting for a few frames...causes freakyness on consoles otherwise on iPad
		if (!MoviesStarted && FramesPassed > 10)
		{
			if (Application.isPlaying)
			{
				MoviesStarted = true;
				Object[] renderers = transform.GetComponentsInChildren(typeof(Renderer));
				System.Array.Resize(ref renderers, renderers.Length + 1);
				renderers[renderers.Length - 1] = renderer;

				foreach (Renderer r in renderers)
				{
					if (r)
					{
						foreach (Material m in r.sharedMaterials)
						{
							if ((m.mainTexture is MovieTexture) && m.mainTexture && !((MovieTexture)m.mainTexture).isPlaying)
							{
								Debug.Log("Playing " + ((MovieTexture)m.mainTexture).name);
								((MovieTexture)m.mainTexture).Play();
								// LoopMovies can only turn looping on; a movie already set to loop
								// keeps looping when this is false.
								if (LoopMovies)
								{
									((MovieTexture)m.mainTexture).loop = true;
								}
							}
						}
					}
				}
			}
		}
	}

	void UpdateRenderQueue(bool useShared)
	{
		if (AlwaysUseSharedMaterials)
		{
			useShared = true;
		}
		// With both offsets zero nothing is written, even when RenderQueueOffsetZMultiplier is
		// non-zero.
		if (RenderQueueOffset != 0 || RenderQueueAbsolute != 0)
		{
			if (!RenderQueueSet)
			{
				RenderQueueSet = true;
				Object[] renderers = transform.GetComponentsInChildren(typeof(Renderer));
				System.Array.Resize(ref renderers, renderers.Length + 1);
				renderers[renderers.Length - 1] = renderer;
				// The depth term is z times the multiplier, truncated toward zero and added; e.g.
				// offset 10, z 2.5 and multiplier 2 give 15, so a shader queue of 3000 becomes
				// 3015, while RenderQueueAbsolute 3100 with the same z gives 3105.
				int depthOffset = RenderQueueOffset + (int)(transform.position.z * RenderQueueOffsetZMultiplier);
				int absDepthOffset = RenderQueueAbsolute + (int)(transform.position.z * RenderQueueOffsetZMultiplier);
				foreach (Renderer r in renderers)
				{
					if (r)
					{
						if (useShared)
						{
							foreach (Material m in r.sharedMaterials)
							{
								if (m)
								{
									// A positive absolute value wins over the offset; a negative
									// one enters this block but uses the shader queue plus the
									// offset.
									if (RenderQueueAbsolute > 0)
									{
										m.renderQueue = absDepthOffset;
									}
									else
									{
										m.renderQueue = m.shader.renderQueue + depthOffset;
									}
								}
							}
						}
						else
						{
							// Renderer.materials hands back per-renderer instances, so these
							// play-mode changes leave the shared material assets untouched.
							foreach (Material m in r.materials)
							{
								if (m)
								{
									if (RenderQueueAbsolute > 0)
									{
										m.renderQueue = absDepthOffset;
									}
									else
									{
										m.renderQueue = m.shader.renderQueue + depthOffset;
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
