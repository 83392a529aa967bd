/*
 * Shows a captured screenshot as a full-view overlay during a level load and removes it once its
 * animations finish. Start creates one shared camera, kept across loads, that draws the "RE HUD"
 * layer above other cameras without clearing. Each LateUpdate calls UpdateCamera, which sizes the
 * overlay to a chosen camera's view, detaches it in world space, binds the captured texture and
 * starts every animation after more than three frames of the new level. Update destroys the
 * overlay and camera when no animation state is still enabled.
 */
using System;
using UnityEngine;
using LandaVel;

[AddComponentMenu("Custom Scripts/Load Transition Overlay")]
public class LoadTransitionOverlay : AdvancedMonoBehavior
{
	internal static Singleton<LoadTransitionOverlay> _Singleton = new Singleton<LoadTransitionOverlay>();
	internal static LoadTransitionOverlay Singleton { get { return (LoadTransitionOverlay) _Singleton; } }
	public static bool IsTransitionActive { get {
			// True only while the singleton exists and is enabled.
			if ( Singleton && Singleton.enabled ) { return true; }
			return false;
		}
	}
	
	internal bool StartedPlayingAniamtion = false;
	
	/// <summary>
	/// Static, so every overlay instance shares one camera. Depth 100 draws it after lower-depth
	/// cameras, and clearing Nothing keeps their image underneath.
	/// </summary>
	static GameObject CreatedCamera;
	void Start() {
		if ( !CreatedCamera ) {
			CreatedCamera = new GameObject();
			CreatedCamera.AddComponent<Camera>();
			CreatedCamera.camera.cullingMask = 1 << LayerMask.NameToLayer( "RE HUD" );
			CreatedCamera.name = "LoadTransitionCamera";
			CreatedCamera.camera.clearFlags = CameraClearFlags.Nothing;
			CreatedCamera.camera.depth = 100;
			DontDestroyOnLoad( CreatedCamera );
		}
	}
	
	public Texture2D Overlay;
	private bool SkipUpdate = false;
	void Update() {
		Overlay = LandaVel.Global.CapturedScreenForTransition;
		
		// The end check starts only after playback has begun, so the overlay is not destroyed
		// before its animations start.
		if ( StartedPlayingAniamtion ) {
			bool stillPlaying = false;
			foreach ( AnimationState anim in animation ) {
				if ( anim.enabled ) {
					stillPlaying = true;
				}
			}
			
			if ( stillPlaying == false ) {
				Destroy( this.gameObject );
				Destroy( CreatedCamera );
			}
		}
	}
	void LateUpdate() {
		// An external call with a GUI camera suppresses the next automatic reposition, keeping
		// that placement for one frame.
		if ( SkipUpdate ) { SkipUpdate = false; return; }
		UpdateCamera( null );
	}
	
	internal void UpdateCamera( Camera guiCamera ) {
		CreatedCamera.transform.localPosition = new Vector3( 0, 0, 0 );

		Camera cameraToUse = CreatedCamera.camera;
		float ratioToOffset = 0.5f;
		//This offset accounts for the UI banners at the top of the screen
		float offset = 1.5f;

		// A supplied GUI camera moves the overlay to the "RE GUI" layer. Otherwise the HUD camera
		// is used when present, and the created camera is the fallback.
		if ( guiCamera ) {
			this.SkipUpdate = true;
			cameraToUse = guiCamera;
			LandaVel.Global.OnBranchGO( this.gameObject, delegate(GameObject o) { o.layer = LayerMask.NameToLayer( "RE GUI" ); } );
		} else {
			if ( BaseGameManager.Singleton && BaseGameManager.Singleton.HUDCamera ) {
				cameraToUse = BaseGameManager.Singleton.HUDCamera.camera;
				BaseGameManager.Singleton.MoveToHUDCamera( this.gameObject );
			}
			offset = -0.5f;
			LandaVel.Global.OnBranchGO( this.gameObject, delegate(GameObject o) { o.layer = LayerMask.NameToLayer( "RE HUD" ); } );
		}
		// The created camera renders only while the overlay uses it.
		CreatedCamera.active = ( cameraToUse == CreatedCamera.camera );
		if ( cameraToUse.orthographic ) {
			this.transform.parent = cameraToUse.transform;
			// Fills the orthographic view. A size of 5 at aspect 16/9 gives a scale of 17.78 by
			// 10.
			this.transform.localScale = new Vector3( cameraToUse.orthographicSize * 2 * cameraToUse.aspect, cameraToUse.orthographicSize * 2, 1 );
			this.transform.localPosition = LandaVel.Global.Multiply( new Vector3( -0.5f / Screen.width, 0.5f / Screen.height, 10 ), this.transform.localScale );
		} else {
			float zPlane = 10;
			// Screen point (0,0) at depth 10 gives the bottom-left corner, and the overlay is
			// scaled to twice its camera-local offsets after dividing by the camera's scale.
			Vector3 rightBottomCameraRange = cameraToUse.ScreenToWorldPoint( new Vector3( 0, 0, zPlane ) );
			this.transform.parent = cameraToUse.transform;
			this.transform.localPosition = new Vector3( rightBottomCameraRange.x / Screen.width * ratioToOffset, rightBottomCameraRange.y / Screen.height * offset, zPlane );
			rightBottomCameraRange = VectorDivide( rightBottomCameraRange, cameraToUse.transform.localScale );
			this.transform.localScale = new Vector3( rightBottomCameraRange.x*2, rightBottomCameraRange.y*2, 1 );
			this.transform.localRotation = Quaternion.Euler( new Vector3( 0, 0, 180 ) );
		}
		// Placement is computed in camera space, and detaching keeps that world pose so the
		// overlay no longer follows the camera.
		transform.parent = null;
		if ( !StartedPlayingAniamtion ) {
			Debug.Log ( "Attaching " + this.name + " to captured image " + LandaVel.Global.CapturedScreenForTransition.name );
			// Only renderers whose shared material name starts with "LoadTransitionMaterial" get
			// the captured screen and render queue 3900.
			LandaVel.Global.OnBranch<Renderer>( this.gameObject, delegate( Renderer r ) { if ( r && r.sharedMaterial && r.sharedMaterial.name.StartsWith( "LoadTransitionMaterial" ) ) {
						r.sharedMaterial.mainTexture = LandaVel.Global.CapturedScreenForTransition;
						r.sharedMaterial.renderQueue = 3900;
						}
				} );
		}
		// Playback waits until more than three frames have passed since the level loaded, and it
		// starts only once.
		if ( LandaVel.Global.FramesSinceLevelLoaded > 3 && !StartedPlayingAniamtion ) {
			foreach ( AnimationState anim in animation ) {
				animation.Play( anim.name );
			}
			StartedPlayingAniamtion = true;
		}
	}
}
