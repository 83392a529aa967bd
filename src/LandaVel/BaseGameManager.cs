/*
 * Provides the scene's central game manager component and its GUI style helpers. GUICast wraps
 * immediate-mode GUI drawing with a color, optional spacing and horizontal centering. The named
 * dictionaries hold inspector-edited colors, floats, textures and audio clips, which static
 * helpers read through the singleton. The manager component runs the per-frame loop. Update
 * advances global counters, drag-and-drop, registered callbacks and an adaptive quality value.
 * LateUpdate chooses between a custom HUD cursor and the system cursor, and OnGUI records input,
 * then draws registered GUI delegates, popups and tooltips.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LandaVel;

namespace LandaVel {
	/// <summary>
	/// A named text style applied around a GUI drawing callback; found by Name through
	/// BaseGameManager.FindGUICast.
	/// </summary>
	[Serializable]
	public class GUICast {
		public string			Name;
		public Color			Color;
		/// <summary>
		/// A fraction passed to UIScaler.X to get the pixel font size, so text scales with the
		/// screen.
		/// </summary>
		public float			NormalizedFontSize = 0.015F;
		/// <summary>
		/// Zero disables spacing; any other value adds the same scaled gap both before and after
		/// the content.
		/// </summary>
		public float			NormalizedSpace = 0;
		public bool				CenterHorizontally;

		/// <summary>
		/// ForceSingleLine always turns wrapping off. Any other value keeps wrapping only if the
		/// base style already wraps (see SetupNewForCast).
		/// </summary>
		[Serializable]
		public enum EWordWrapBehavior {
			Default,
			ForceSingleLine,
			ForceWrap
		}
		public EWordWrapBehavior	WordWrap;

		[Serializable]
		public delegate void DOnGUI();

		/// <summary>
		/// Draws d tinted with Color. When centering, the flexible spaces on both sides of d inside
		/// a horizontal group push the content to the middle.
		/// </summary>
		public void OnGUI(DOnGUI d) {
			Global.GUIColorize(Color, delegate {
				AddSpace();
				if (CenterHorizontally) {
					GUILayout.BeginHorizontal();
					GUILayout.FlexibleSpace();
				}
				d();
				if (CenterHorizontally) {
					GUILayout.FlexibleSpace();
					GUILayout.EndHorizontal();
				}
				AddSpace();
			});
		}

		private void AddSpace() {
			if (NormalizedSpace != 0) {
				GUILayout.Space(UIScaler.X(NormalizedSpace));
			}
		}
	}

	/// <summary>
	/// Non-generic subclasses give Unity's serializer concrete types it can store in inspector
	/// fields.
	/// </summary>
	[Serializable]
	public class SerializedDictionaryNamedColor : SerializedDictionaryNamed<Color> { }
	[Serializable]
	public class SerializedDictionaryNamedFloat : SerializedDictionaryNamed<float> { }
	[Serializable]
	public class SerializedDictionaryNamedAudioClip : SerializedDictionaryNamed<AudioClip> { }
	[Serializable]
	public class SerializedDictionaryNamedTexture2D : SerializedDictionaryNamed<Texture2D> { }

	/// <summary>
	/// A string-keyed dictionary whose new entries get a generated placeholder key.
	/// </summary>
	[Serializable]
	public class SerializedDictionaryNamed<TValue> : SerializedDictionary<string, TValue> {
		public override Entry DefaultEntry {
			get {
				// The number is the key count at the time of the call, so with three keys the new
				// entry is named "Entry 3".
				return new Entry { Key = "Entry " + SerializedKeys.Count };
			}
			set {
				base.DefaultEntry = value;
			}
		}
	}
}

[AddComponentMenu("LandaVel/BaseGameManager")]
public class BaseGameManager : LandaVel.AdvancedMonoBehavior {
	public						GameObject							DefaultLoadTransition;
	public						GameObject[]						ObjectsToInstantiate;

	internal					GameObject							CustomHUDCursor;

	public						UserManager							DefaultUserManager;

	public						AutoInstantiateToAnchor				LateLoadedPersistentElements;

	internal					int									Score;
				private			GameObject							HUDScoreNumber;
				private			bool								HUDScoreDestroyed;

	internal					GameObject							HUDCamera;
	public						Camera								HUDCameraPrefab;
	public						GlowCamera							GlowCameraPrefab;

	public						GameObject							DefaultPopupTextPrefab;

	public						bool								ManagedOnGUI = true;

	/// <summary>
	/// Both counters are divided by five once past 50 frames, so their ratio stays a running frame
	/// rate that favours recent frames.
	/// </summary>
	private						float 								FrameSinceStart;
	private						float 								TimeSinceStart;
	private						float								LastGlobalQualityUpdate;
	private						float								LastGlobalQualityUpdateTime;
	private						float								TargetFramerate = 60;
	/// <summary>
	/// Starts at 0.5; Update keeps it within its clamp range and notifies listeners at most once
	/// per second.
	/// </summary>
	internal					float								GlobalQuality = 0.5F;



	#region Serialized data
	public						float	 							FixedUpdateFramesPerSecond = 60;
	[SerializeField]
	public						List<LandaVel.GUICast>			GUICasts = new List<LandaVel.GUICast>();
	[SerializeField]
	public						LandaVel.SerializedDictionaryNamedColor	NamedColors						= new LandaVel.SerializedDictionaryNamedColor();
	[SerializeField]
	public						LandaVel.SerializedDictionaryNamedFloat	NamedFloats						= new LandaVel.SerializedDictionaryNamedFloat();
	[SerializeField]
	public						LandaVel.SerializedDictionaryNamedTexture2D	NamedTexture2Ds	= new LandaVel.SerializedDictionaryNamedTexture2D();
	[SerializeField]
	public						LandaVel.SerializedDictionaryNamedAudioClip	NamedAudioClips	= new LandaVel.SerializedDictionaryNamedAudioClip();

	internal static				LandaVel.PlayerPrefsFloat			OptionsMusicVolume				= new LandaVel.PlayerPrefsFloat("OptionsMusicVolume", 0.5F);
	internal static				LandaVel.PlayerPrefsFloat			OptionsMasterVolume				= new LandaVel.PlayerPrefsFloat("OptionsMasterVolume", 1);

	public						GUIBaseResourcesClass				BaseGUIResources				= new GUIBaseResourcesClass();
	[Serializable]
	public class GUIBaseResourcesClass {
		public					Texture2D							LevelShortcutBackground;
		public					Texture2D							LevelShortcutSnapshotDarkenOverlay;
		public					GUISkin								LevelShortcutSkin;
		public					Texture2D							TopBorderBackground;
		public					Texture2D							BottomBorderBackground;
		public					UIPopupWindow						DefaultPopupWindow;
		public					Color[]								DifficultyStampColors;
		public					GUISkin								DefaultUISkin;
		public					GUISkin								PopupWindowSkin;
		public					GUISkin								ButtonBarSkin;
		public					GUISkin								TooltipSkin;
		public					GameObject							DownloadingOverlayPrefab;
		public					GameObject							NewOverlayPrefab;
		public					GameObject							LockedOverlayPrefab;
		public					GameObject							RadialMenuDefaultBladePrefab;
	}
	public						int									UIScalerHeight					= 1000;
	#endregion

	#region Static variables
	/// <summary>
	/// Each reads a normalized size from NamedFloats (seeded in OnInspectorGUI) and scales it with
	/// UIScaler.X to pixels.
	/// </summary>
	public						static int							FontSizeLarge					{ get { return LandaVel.UIScaler.X(NamedFloatsStatic.Get("NormalizedFontSizeLarge")); } }
	public						static int							FontSizeNormal					{ get { return LandaVel.UIScaler.X(NamedFloatsStatic.Get("NormalizedFontSizeNormal")); } }
	public						static int							FontSizeSmall					{ get { return LandaVel.UIScaler.X(NamedFloatsStatic.Get("NormalizedFontSizeSmall")); } }
	
	/// <summary>
	/// Without a manager in the scene, these return a fresh empty dictionary instead of null, so
	/// callers never dereference null.
	/// </summary>
	private						static LandaVel.SerializedDictionaryNamedColor	NamedColorsStatic			{ get { if (Singleton) {return Singleton.NamedColors;} return new LandaVel.SerializedDictionaryNamedColor(); } }
	private						static LandaVel.SerializedDictionaryNamedFloat	NamedFloatsStatic			{ get { if (Singleton) {return Singleton.NamedFloats;} return new LandaVel.SerializedDictionaryNamedFloat(); } }
	private						static LandaVel.SerializedDictionaryNamedTexture2D	NamedTexture2DsStatic	{ get { if (Singleton) {return Singleton.NamedTexture2Ds;} return new LandaVel.SerializedDictionaryNamedTexture2D(); } }
	private						static LandaVel.SerializedDictionaryNamedAudioClip	NamedAudioClipsStatic	{ get { if (Singleton) {return Singleton.NamedAudioClips;} return new LandaVel.SerializedDictionaryNamedAudioClip(); } }
	
	internal delegate void DelegateUpdateStatic();
	[System.Obsolete("Moved to Global")]
	internal static List<DelegateUpdateStatic>	DelegatesUpdateStatic	= new List<DelegateUpdateStatic>();
	internal static List<DelegateUpdateStatic>	DelegatesLateUpdateStatic	= new List<DelegateUpdateStatic>();


	public static List<string>					DebugInfoForThisFrame	= new List<string>();
	#endregion

	public static						void		UpdateTimeScale() {
	}

	/// <summary>
	/// Finds or creates the overlay child, named after the prefab, under parent. It then drives the
	/// overlay's animations from progress. It creates nothing once progress reaches 1, so it
	/// returns null if no overlay existed by then.
	/// </summary>
	internal				 GameObject		AssureDownloadingOverlay(GameObject parent, float progress, float scaleMultiplier) {
		Transform T = parent.transform.FindChild(BaseGUIResources.DownloadingOverlayPrefab.name);
		GameObject o = null;
		if (T) {
			o = T.gameObject;
		}
		if (!o && progress < 1) {
			o = Instantiate(BaseGUIResources.DownloadingOverlayPrefab) as GameObject;
			o.name = BaseGUIResources.DownloadingOverlayPrefab.name;
			o.transform.parent = parent.transform;
			o.transform.localPosition = BaseGUIResources.DownloadingOverlayPrefab.transform.localPosition;
			// The multiplier is applied only on creation; later calls with another value leave an
			// existing overlay's scale alone.
			o.transform.localScale *= scaleMultiplier;
		}
		if (o) {
			// Copies the parent's layer onto the overlay and its descendants so the same camera
			// renders them.
			LandaVel.Global.OnBranchGO(o, delegate(GameObject oin) {
				oin.layer = parent.layer;
			});
		}
		if (o) {
			foreach (AnimationState s in o.animation) {
				// For example, progress 0.4 plays each "Progress" clip frozen at 40% (speed 0) on
				// layer 2, along with the "Enabled" clips. Progress of 1 or more plays only the
				// "Done" clips.
				if (progress < 1) {
					if (s.name.StartsWith("Progress")) {
						o.animation.Play(s.name);
						s.normalizedTime = progress;
						s.normalizedSpeed = 0;
						s.layer = 2;
					}
					if (s.name.StartsWith("Enabled")) {
						o.animation.Play(s.name);
					}
				}
				else {
					if (s.name.StartsWith("Done")) {
						o.animation.Play(s.name);
					}
				}
			}
		}
		return o;
	}

	public virtual int CurrentDifficultyIndex { get {return 0;} }
	public virtual string DifficultyName(int index) { return "Normal"; }

	public static GUISkin TooltipSkin					{ get { return Singleton.BaseGUIResources.TooltipSkin; } }
	
	internal float Framerate { get {
		// Average frames per second over the decayed window kept by Update.
		return FrameSinceStart/TimeSinceStart;
	}}
	
	internal static bool ShowCursorThisFrame;
	
	private static BaseGameManager _BaseGameManagerSingleton;
	/// <summary>
	/// Cached after the first successful FindObjectOfType. The search repeats on each access while
	/// none exists or the cached one was destroyed, since Unity's == treats destroyed objects as
	/// null.
	/// </summary>
	internal static BaseGameManager Singleton 		{
		get {
			if (_BaseGameManagerSingleton == null) {
				_BaseGameManagerSingleton = (BaseGameManager)FindObjectOfType (typeof(BaseGameManager));
			}
			return _BaseGameManagerSingleton;
		}
	}
	
	protected void Start() {
		// For example, the default 60 gives a physics step of 1/60 ≈ 0.0167 seconds.
		Time.fixedDeltaTime						= 1 / FixedUpdateFramesPerSecond;
		Get(ref HUDCamera, "HUDCamera");
		// A HUD camera is instantiated from the prefab only if HUDCamera is still unset after Get.
		if (!HUDCamera && HUDCameraPrefab) {
			HUDCamera = Instantiate(HUDCameraPrefab.gameObject) as GameObject;
			HUDCamera.name = "HUDCamera";
		}
		
		foreach (GameObject go in ObjectsToInstantiate) {
			if (go) {
				GameObject o = Instantiate(go) as GameObject;
				// Each spawned copy is parented under the manager.
				o.transform.parent = transform;
			}
		}
	}

	/// <summary>
	/// The three font-size keys here are the ones FontSizeLarge, FontSizeNormal and FontSizeSmall
	/// read.
	/// </summary>
	internal		void		OnInspectorGUI() {
		NamedColors.Assure("Number", Color.white * 0.9F);
		NamedColors.Assure("UpgradeNumber", Color.yellow);
		NamedColors.Assure("UpgradeUnaffordable", Color.red);

		NamedColors.Assure("Description", Color.gray * 1.3F);
		NamedColors.Assure("SmallDescription", Color.gray * 1.1F);
		NamedColors.Assure("Title", Color.cyan);
		
		NamedFloats.Assure("NormalizedFontSizeNormal", 0.0125F);
		NamedFloats.Assure("NormalizedFontSizeLarge", 0.015F);
		NamedFloats.Assure("NormalizedFontSizeSmall", 0.01F);
	}
	
	private			void		Update() {
		if (Input.GetKeyDown(KeyCode.D) && Input.GetKey(KeyCode.LeftShift)) {
			// Shift+D toggles the mouse-button readout drawn in OnGUI.
			DebugDisplayActive = !DebugDisplayActive;
		}
		LandaVel.Global.FramesSinceLevelLoaded++;
		// The stored master volume is reapplied every frame, so option changes take effect
		// immediately.
		AudioListener.volume = OptionsMasterVolume;
		LandaVel.DragDrop.Left.Update();
		LandaVel.DragDrop.Right.Update();
		foreach (DelegateUpdateStatic d in DelegatesUpdateStatic) {
			d();
		}
		
		UserManager um = UserManager.Singleton;
		// Post-load callbacks run once, on the first Update of a frame after the recorded load
		// frame, and the reset to 0 stops them from repeating.
		if (LandaVel.Global.LoadedLevelAndUpdateIsNeededFrame > 0 && Time.frameCount - LandaVel.Global.LoadedLevelAndUpdateIsNeededFrame > 0) {
			LandaVel.Global.LoadedLevelAndUpdateIsNeededFrame = 0;
			foreach (LandaVel.Global.DelegatePostLoadScene p in LandaVel.Global.DelegatesPostLoadScene) {
				p();
			}
		}
		
		LandaVel.Global.Update();

		FrameSinceStart++;
		TimeSinceStart += LandaVel.Global.RealtimePassedThisFrame;
		// For example, after 51 frames totalling 1.02 s (50 fps), the counters become 10.2 and
		// 0.204. The rate is still 50, but new frames now shift it five times faster.
		if (FrameSinceStart > 50) {
			FrameSinceStart	/= 5;
			TimeSinceStart	/= 5;
		}
		// Quality adapts only after 100 frames since the level loaded, so load-time stalls do not
		// lower it.
		if (LandaVel.Global.FramesSinceLevelLoaded > 100) {
			// Quality moves toward 1 when the frame rate beats the target and down when it falls
			// short, scaled by 0.0005 per second. At 40 fps against 60 the lower clamp bound is
			// 40/60 ≈ 0.67, so a slow frame rate also pulls quality toward that ratio; above the
			// target the bound stays at 1.
			GlobalQuality = Mathf.Clamp(GlobalQuality + (Framerate - TargetFramerate) * Time.deltaTime * 0.0005F, Mathf.Min(Framerate / TargetFramerate, 1), 1);
			// Below 30% of the target (18 fps at 60) quality drops by 3 per second. This runs
			// after the clamp, so the value can fall under the bound until the next frame clamps
			// it again.
			if (Framerate < TargetFramerate * 0.3F) {
				GlobalQuality -= 3 * Time.deltaTime;
			}
			
			// Listeners are notified only when the last notice is more than one second away from
			// Time.time, in either direction.
			if (Mathf.Abs(LastGlobalQualityUpdateTime - Time.time) > 1) {
				LastGlobalQualityUpdateTime = Time.time;
				LastGlobalQualityUpdate = GlobalQuality;
				foreach (DelegateGlobalQualityChanged dlgtfun in DelegatesGlobalQualityChanged) {
					dlgtfun();
				}
			}
		}
	}

	private			void		LateUpdate() {
		bool ShowOwnCursor = false;
		// The custom cursor follows the mouse in HUD camera space unless some code set
		// ShowCursorThisFrame during this frame.
		if(CustomHUDCursor && HUDCamera && !ShowCursorThisFrame){
			CustomHUDCursor.transform.position = HUDCamera.camera.ScreenToWorldPoint(Input.mousePosition);
			CustomHUDCursor.transform.parent = HUDCamera.transform;
			ShowOwnCursor = true;
		}
		// A focused popup always gets the system cursor.
		if (UIPopupWindow.FocusWindow) {
			ShowOwnCursor = false;
		}
		Screen.showCursor = !ShowOwnCursor;
		// Reset every frame, so callers wanting the system cursor must set it again each frame.
		ShowCursorThisFrame = false;
		
		// Null delegates are removed before the loop so none is invoked.
		LandaVel.Global.RemoveNull(DelegatesLateUpdateStatic);
		foreach (DelegateUpdateStatic d in DelegatesLateUpdateStatic) {
			d();
		}
		
		LandaVel.Game.AssureSetupLandavelInstancesLateUpdate();
	}

	internal		void		GUIDrawStatusBar(Rect area, float normalizedValue, Texture2D topBarTexture) {
		GUIStyle thisone = new GUIStyle();
		thisone.normal.background = topBarTexture;
		GUI.Box(	area, string.Empty);
		// The fill width is rounded to the nearest pixel: a 200-pixel bar at 0.37 gives 74.5,
		// truncated to 74.
		GUI.Label(	new Rect(area.left, area.top, (int)(area.width * normalizedValue + 0.5F), area.height), string.Empty, thisone);
	}

	private static bool DebugDisplayActive = false;
	
	private int LastGUIFrame = 0;
	
	public 			void		OnGUI() {
		if(BaseGUIResources.DefaultUISkin) {
			GUI.skin = BaseGUIResources.DefaultUISkin;
		}
		// OnGUI runs once per GUI event, several times a frame. The modifier flags and pressed
		// keys are cleared only on the first call of each frame, so they collect across all of
		// that frame's events.
		if (LastGUIFrame != Time.frameCount) {
			LastGUIFrame = Time.frameCount;
			LandaVel.Global.IsCtrlDown = false;
			LandaVel.Global.IsShiftDown = false;
			LandaVel.Global.KeysPressedThisFrame.Clear();
		}
		if (Event.current.control) {
			LandaVel.Global.IsCtrlDown = true;
		}
		if (Event.current.shift) {
			LandaVel.Global.IsShiftDown = true;
		}
		// Mouse buttons 0 to 2 are recorded as KeyCode.Mouse0 to Mouse2 alongside keyboard keys.
		if (Event.current.type == EventType.MouseDown) {
			if (Event.current.button == 0)
				LandaVel.Global.KeysPressedThisFrame.Add(KeyCode.Mouse0);
			if (Event.current.button == 1)
				LandaVel.Global.KeysPressedThisFrame.Add(KeyCode.Mouse1);
			if (Event.current.button == 2)
				LandaVel.Global.KeysPressedThisFrame.Add(KeyCode.Mouse2);
		}
		if (Event.current.type == EventType.KeyDown && Event.current.keyCode != KeyCode.None) {
			LandaVel.Global.KeysPressedThisFrame.Add(Event.current.keyCode);
		}
		if (ManagedOnGUI) {
			LandaVel.Global.StartTopLevelOnGUI();	
		}

		if(DebugDisplayActive){
			GUILayout.BeginVertical();
			GUILayout.Label ("GetMouseButton(0)=" + Input.GetMouseButton(0));
			GUILayout.Label ("GetMouseButtonDown(0)=" + Input.GetMouseButtonDown(0));
			GUILayout.EndVertical();
		}


		//Display all normal GUI elements
		if (!LoadTransitionOverlay.IsTransitionActive) {
			// Registered GUI callbacks are skipped entirely while a load transition is showing.
			foreach (DelegateOnGUI dlgt in DelegatesOnGUI) {
				dlgt();
			}
		}

		//Debug draw
		DebugInfoForThisFrame.Clear();
		if (DebugInfoForThisFrame.Count > 0) {
			GUILayout.BeginArea(new Rect(0,0,Screen.width, Screen.height));
			GUILayout.BeginVertical();
			foreach (string s in DebugInfoForThisFrame) {
				GUILayout.Label(s);
			}
			GUILayout.EndHorizontal();
			GUILayout.EndArea();
			if (Event.current.type == EventType.Repaint) {
				DebugInfoForThisFrame.Clear();
			}
		}

		
		// Destroyed popups compare equal to null in Unity and are dropped before drawing. Indexing
		// rather than foreach tolerates popups added to the list while drawing.
		UIPopupWindow.Popups.RemoveAll(delegate(UIPopupWindow t) { return !t; });
		for (int i = 0; i < UIPopupWindow.Popups.Count; i ++) {
			UIPopupWindow t = UIPopupWindow.Popups[i];
			if (t && t.Active) {
				t.OnGUIManagedFakeWindow();
			}
		}
		// Tooltips come after popups so they draw on top.
		LandaVel.Global.OnGUIPreTooltip();
		LandaVel.Global.OnGUIForTooltip();
		if (ManagedOnGUI) {
			LandaVel.Global.EndTopLevelGUI(UIElementManager.Singleton);
		}
	}

	/// <summary>
	/// Spawns a text prefab at a world position and moves it into HUD space so it overlays the
	/// scene. Without a prop, the default prefab is used.
	/// </summary>
	internal		GameObject	DisplayPopupText(Vector3 position, Color color, string text, GameObject prop) {
		if (!prop) prop = DefaultPopupTextPrefab;
		GameObject go		= Instantiate(prop) as GameObject;
		go.name				= "PopupText_" + text;
		go.transform.position= position;
		// Multiplying by gray (0.5, 0.5, 0.5, 1) halves the RGB channels and keeps alpha; white
		// becomes mid-gray.
		color *= Color.gray;
		LandaVel.Global.OnBranch<TextMesh>(go, delegate(TextMesh t) {
			t.text = text;
			t.renderer.material.color = color;
		});
		// The main camera's screen point, including its depth, is reprojected through the HUD
		// camera so the text keeps its on-screen spot.
		Vector3 screenPos = Camera.main.WorldToScreenPoint(go.transform.position);
		go.transform.position = HUDCamera.camera.ScreenToWorldPoint(screenPos);
		go.transform.parent = HUDCamera.transform;
		return go;
	}

	internal		GameObject	DisplayPopupTextHUDSpace(Vector3 position, Color color, string text, GameObject prop) {
		// The text is spawned at the origin and then placed by local HUD-camera coordinates. The z
		// offset of 10 puts it 10 units further in front of the camera.
		GameObject go		= DisplayPopupText(new Vector3(0,0,0), color, text, prop);
		position.z += 10;
		go.transform.localPosition = position;
		return go;
	}

	internal				delegate	void DelegateGlobalQualityChanged();
	internal				List<DelegateGlobalQualityChanged> DelegatesGlobalQualityChanged = new List<DelegateGlobalQualityChanged>();
	
	internal				delegate	void DelegateDifficultyLevelChanged();
	internal				List<DelegateDifficultyLevelChanged> DelegatesDifficultyLevelChanged = new List<DelegateDifficultyLevelChanged>();
	
	internal				delegate	void DelegateUpdateAndReportAchievements();
	internal				List<DelegateUpdateAndReportAchievements> DelegatesUpdateAndReportAchievements = new List<DelegateUpdateAndReportAchievements>();

	internal				delegate	void DelegateUserDataUpdated(UserManager.User user);
	internal				List<DelegateUserDataUpdated> DelegatesUserDataUpdated = new List<DelegateUserDataUpdated>();
	
	internal				delegate	void DelegateGameStateChanged();
	internal				List<DelegateGameStateChanged> DelegatesGameStateChanged = new List<DelegateGameStateChanged>();

	internal				delegate	void DelegateOnGUI();
	internal				List<DelegateOnGUI> DelegatesOnGUI = new List<DelegateOnGUI>();


	internal			delegate	void GetURLDelegate(WWW www);

	internal					static	void GetURL(string url, GetURLDelegate d) {
		// The coroutine runs on the UserManager singleton. The callback gets the WWW after the
		// request finishes, whatever the outcome.
		UserManager.Singleton.StartCoroutine(GetURLCoroutine(url, d));
	}
	
	private static		IEnumerator	GetURLCoroutine(string url, GetURLDelegate d) {
		WWW www = new WWW(url);
		Debug.Log("starting request for URL=" + url);
		yield return www;
		Debug.Log("Got WWW=" + www);
		d(www);
	}

				internal		void	MoveToHUDCamera(GameObject go) {
		// The screen-space reprojection is skipped when the object is already under the HUD
		// camera, so repeated calls do not move it.
		if (go.transform.parent != HUDCamera.transform) {
			Vector3 screenPos = Camera.main.WorldToScreenPoint(go.transform.position);
			go.transform.position = HUDCamera.camera.ScreenToWorldPoint(screenPos);
			go.transform.parent = HUDCamera.transform;
		}
		
		foreach (GameObject o in LandaVel.AdvancedMonoBehavior.ListChildren(go, true)) {
			o.layer = LayerMask.NameToLayer("RE HUD");
		}
	}

	public static LandaVel.GUICast FindGUICast(string name) {
		// Returns the first cast with a matching name, or null.
		return Singleton.GUICasts.Find( delegate(LandaVel.GUICast c) { if (c.Name == name) { return true;} return false;});
	}
	
	public static Color ColorOfGUICast(string castName) {
		LandaVel.GUICast cast = FindGUICast(castName);
		if (cast != null) {
			return cast.Color;
		}
		return Color.white;
	}
	
	/// <summary>
	/// Copies the base style, then sets the skin font and scaled size. A Default cast on a wrapping
	/// label style wraps, while ForceWrap on a non-wrapping style stays single-line.
	/// </summary>
	private static GUIStyle SetupNewForCast(GUIStyle s, LandaVel.GUICast c) {
		GUIStyle style = new GUIStyle(s);
		style.font = GUI.skin.font;
		style.fontSize = LandaVel.UIScaler.X(c.NormalizedFontSize);
		if (c.WordWrap == LandaVel.GUICast.EWordWrapBehavior.ForceSingleLine || !style.wordWrap) {
			style.wordWrap = false;
		}
		else {
			style.wordWrap = true;
		}
		return style;
	}
	
	public static void GUILayoutLabelByGUICast(string text, string nameOfCast) {
		LandaVel.GUICast cast = FindGUICast(nameOfCast);
		if (cast != null) {
			GUIStyle ns = SetupNewForCast(GUI.skin.label, cast);
			cast.OnGUI( delegate() {
				GUILayout.Label(text, ns);
			});
		}
		else {
			Debug.LogError("Error, cast " + nameOfCast + " not found");
		}
	}

	/// <summary>
	/// An unknown cast name falls back to the "Button" cast. If neither exists, it logs an error
	/// and returns false.
	/// </summary>
	public static bool GUIButtonByGUICast(string text, string nameOfCast) {
		LandaVel.GUICast cast = FindGUICast(nameOfCast);
		bool ret = false;
		if (cast == null) {
			cast = FindGUICast("Button");
		}
		if (cast != null) {
			GUIStyle ns = SetupNewForCast(GUI.skin.button, cast);
			cast.OnGUI( delegate() {
				ret = GUILayout.Button(text, ns);
			});
		}
		else {
			Debug.LogError("Error, cast " + nameOfCast + " not found");
		}
		return ret;
	}

	//description may be null or ""
	//numberPostfix may be null or ""
	// maximum >= minimum
	// current control type must be Layout -> GUILayout.
	public static void OnGUINumberAndDescription(string description, int minimum, int maximum, int fontSize, string numberPostfix = null) {
		if (numberPostfix == null) {
			numberPostfix = "";
		}
		
		// An empty description still draws a lone ":" label.
		if (description != null) {
			Global.GUIColorize(ColorOfGUICast("Description"), delegate() {
				GUILayout.Label(description + ":", fontSize.Sized(GUI.skin.label));
			});
		}
				
		Global.GUIColorize(ColorOfGUICast("Number"), delegate() {
			string text = " " + minimum.FormatForScore() + numberPostfix;
			// Equal bounds show one number. For example, minimum 5, maximum 10 and postfix "%"
			// show the formatted 5, "%", " - ", then the formatted 10 and "%".
			if (maximum > minimum) {
				text += " - " + maximum.FormatForScore() + numberPostfix;
			}
			GUILayout.Label(text, fontSize.Sized(GUI.skin.label));
		});
	}
}
