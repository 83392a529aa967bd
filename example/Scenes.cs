// The host's part: builds each scene as the engine's scene file would hold it: the objects, their components and
// the settings the game reads. Art is left blank: textures and meshes are empty placeholders.
using System;
using LandaVel;
using UnityEngine;

static partial class Scenes
{
	public const string First = "MainMenu";

	public static void Register()
	{
		Player.AddLevel("MainMenu", MainMenu);
		Player.AddLevel("Level1", Level1);
		Player.AddLevel("ModelViewer", ModelViewerScene);
		Player.AddLevel("TutorialLevel", TutorialLevel);
		Player.AddLevel("Vehicle", VehicleScene);
		Player.AddLevel("VehicleArena", VehicleArena);
		Player.AddLevel("UISentinelsLevelSelect", LevelSelect);
	}

	static GameObject Make(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		if (parent) go.transform.parent = parent;
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	/// A prefab: an object that lives outside the scene until it is instantiated.
	static GameObject Prefab(string name, params Type[] components)
	{
		Player.BuildingAssets = true;
		try { return Make(name, null, components); } finally { Player.BuildingAssets = false; }
	}

	/// An Animation holding a half-second clip by each name.
	static void Clips(GameObject go, params string[] names)
	{
		Animation a = go.AddComponent<Animation>();
		a.playAutomatically = false;
		foreach (string n in names) a.AddClip(new AnimationClip { name = n, length = 0.5f }, n);
	}

	/// What every scene holds: the game manager with its resources, the main camera and the UI camera.
	static GameManager Common()
	{
		GameManager gm = Make("GameManager", null, typeof(GameManager)).GetComponent<GameManager>();
		BaseGameManager.GUIBaseResourcesClass r = gm.BaseGUIResources;
		r.DefaultUISkin = new GUISkin { name = "DefaultUISkin" };
		r.PopupWindowSkin = new GUISkin { name = "PopupWindowSkin" };
		r.TooltipSkin = new GUISkin { name = "TooltipSkin" };
		r.DefaultPopupWindow = Prefab("PopupWindow", typeof(UIPopupWindow)).GetComponent<UIPopupWindow>();
		r.DownloadingOverlayPrefab = Prefab("DownloadingOverlay");
		Clips(r.DownloadingOverlayPrefab, "Progress", "Enabled", "Done");
		gm.DefaultLoadTransition = Prefab("LoadTransition", typeof(LoadTransitionOverlay));
		Clips(gm.DefaultLoadTransition, "LoadTransitionFade");
		GameObject users = Prefab("UserManager", typeof(UserManager), typeof(Director), typeof(PHPHandler));
		users.GetComponent<Director>().PHP = users.GetComponent<PHPHandler>();
		users.GetComponent<UserManager>().kDirector = users.GetComponent<Director>();
		users.GetComponent<PHPHandler>().sBaseUrl = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "";
		gm.DefaultUserManager = users.GetComponent<UserManager>();
		foreach (string cast in new[] { "Title", "Number", "Description", "SmallDescription", "MenuButton", "MenuLabel", "InGameMenuButton", "Button", "UpgradeNumber", "UpgradeUnaffordable" })
			gm.GUICasts.Add(new GUICast { Name = cast, Color = Color.white });
		gm.NamedColors.Assure("PreviewButtonActive", Color.white);
		gm.NamedFloats.Assure("NormalizedFontSizeNormal", 0.0125f);
		gm.NamedFloats.Assure("NormalizedFontSizeLarge", 0.015f);
		gm.NamedFloats.Assure("NormalizedFontSizeSmall", 0.01f);

		GameObject main = Make("Main Camera", null, typeof(Camera), typeof(AudioListener));
		main.tag = "MainCamera";
		main.transform.position = new Vector3(0, 20, -20);
		main.transform.rotation = Quaternion.Euler(45, 0, 0);

		GameObject ui = Make("UIElementManager", null, typeof(Camera), typeof(UIElementManager));
		ui.camera.cullingMask = 1 << LayerMask.NameToLayer("RE GUI");
		ui.camera.depth = 10;
		ui.camera.clearFlags = CameraClearFlags.Depth;
		ui.GetComponent<UIElementManager>().ForceActivate = true;
		return gm;
	}

	/// A menu button in front of the UI camera: a collider to click and a TextMesh caption.
	static UIElementButton Button(string name, string caption, float y)
	{
		GameObject anchor = Make(name + "Anchor", null);
		GameObject b = Make(name, anchor.transform, typeof(TextMesh), typeof(Collider), typeof(UIElementButton));
		b.transform.position = new Vector3(0, y, 20);
		b.transform.localScale = new Vector3(6, 1.5f, 1);
		b.GetComponent<TextMesh>().text = caption;
		UIElementButton e = b.GetComponent<UIElementButton>();
		e._TextToDisplay = caption;
		return e;
	}

	static void MainMenu()
	{
		Common();
		Make("MainMenu", null, typeof(UISentinelsMainMenu));
		Button("BuildPhaseButton", "Build Phase", 4);
		Button("ContinuousButton", "Continuous", 2);
		Button("TutorialButton", "Tutorial", 0);
		Button("OptionsButton", "Options", -2);
		Button("QuitButton", "Quit", -4);
		Music();
	}
}
