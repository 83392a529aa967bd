/*
 * Drives a status-bar texture offset from a normalized value and eases the shown value toward the
 * target each frame. The offset is written into the material's "_StatusBar" texture.
 */
using UnityEngine;
using LandaVel;

[ExecuteInEditMode]
[AddComponentMenu("Custom Scripts/GUINormalizedStatusBar")]
public class GUINormalizedStatusBar : AdvancedMonoBehavior
{
	public float SlideSpeed;
	public float SlideSpeedPerDistance;
	float LastUpdateTime;
	/// <summary>
	/// -1 is a sentinel that makes the next Update jump straight to NormalizedValue instead of
	/// sliding.
	/// </summary>
	public void SnapToPosition() { DisplayedNormalizedValue = -1; }
	void Update () {
		if ( DisplayedNormalizedValue == NormalizedValue ) { return; }
		Material material;
		// Edit mode writes to the shared material asset, and play mode writes to the per-renderer
		// instance that Unity creates through renderer.material.
		if ( !Application.isPlaying ) {
			material = this.renderer.sharedMaterial;
		} else {
			material = this.renderer.material;
		}
		if ( DisplayedNormalizedValue == -1 || SlideSpeed  == 0 ) {
			DisplayedNormalizedValue = NormalizedValue;
		}
		// The step grows with the remaining gap. With SlideSpeed 0.5, SlideSpeedPerDistance 2 and
		// a gap of 0.25, the step is 1.0 per second, scaled by deltaTime.
		DisplayedNormalizedValue = SlideTowards( DisplayedNormalizedValue, NormalizedValue, (SlideSpeed + SlideSpeedPerDistance * Mathf.Abs( DisplayedNormalizedValue - NormalizedValue ) ) * Time.deltaTime );
		// With the defaults of value 0.5, multiply 1 and offset 0.5, the offset is 0. Value 1
		// gives -0.5.
		material.SetTextureOffset( "_StatusBar", new Vector2( -DisplayedNormalizedValue * TextureMultiply + TextureOffset, 0 ) );
	}
	public float NormalizedValue = 0.5f;
	public float TextureOffset = 0.5f;
	public float TextureMultiply = 1;
	private float DisplayedNormalizedValue = -1;

}
