/*
 * Runs the main menu by polling named UI elements each frame. Start removes the container of the
 * quit button on the web player, and always removes the container of the manage button. Update
 * opens the options popup whenever its button is clicked. The quit, tutorial and two mode buttons,
 * plus their download overlays, respond only when requiresNoKongBridge is true. Each mode button
 * sets the static continuous-mode flag and then loads its scene through the LoadTransition object.
 * OnGUI only wraps the UI element manager's drawing in the top-level GUI setup.
 */
using System;
using UnityEngine;
using LandaVel;

public class UISentinelsMainMenu : MonoBehaviour
{
	public GameObject LoadTransition;
    void Start()
	{
		// The button's parent object is destroyed, so its whole container disappears, not just the
		// button.
		if (Global.IsWebPlayer && GameObject.Find("QuitButton"))
			Destroy(GameObject.Find("QuitButton").transform.parent.gameObject);
		if (GameObject.Find("ManageButton"))
			Destroy(GameObject.Find("ManageButton").transform.parent.gameObject);
    }


	void AddLoadTransition(string levelName, UIElement element)
	{
		// The streaming progress runs from 0 to 1 and is drawn as an overlay one centimetre in
		// size. Nothing is drawn when the element is missing.
		float sizeInCM = 1;
		if (element)
		{
			float progress = Application.GetStreamProgressForLevel(levelName);
			BaseGameManager.Singleton.AssureDownloadingOverlay(element.gameObject, progress, sizeInCM);
		}
	}

	void Update()
	{
		UserManager.CheckLocalUserMessages();

		if (UIElementManager.Singleton.IsClicked("OptionsButton"))
		{
			LaunchOptionsPopup();
		}

		// The flag is true outside the web player, or when the page URL contains the given host,
		// or when the connection reports connected. Otherwise the buttons below are ignored and no
		// download overlays are drawn.
		bool requiresNoKongBridge = !Global.IsWebPlayer;
		if (Application.absoluteURL.Contains("kongregate.com"))
			requiresNoKongBridge = true;
		if (Kongregate.isConnected)
			requiresNoKongBridge = true;

		if (requiresNoKongBridge)
		{
			if (UIElementManager.Singleton.IsClicked("QuitButton"))
			{
				Application.Quit();
			}

			if (UIElementManager.Singleton.IsClicked("TutorialButton"))
			{
				// The static flag is set before the load because static fields outlive the scene
				// change.
				SentinelsLevel.IsContinuousMode = false;
				Global.LoadLevelWithTransition("TutorialLevel", LoadTransition);
			}

			if (UIElementManager.Singleton.IsClicked("BuildPhaseButton"))
			{
				SentinelsLevel.IsContinuousMode = false;
				Global.LoadLevelWithTransition("Level1", LoadTransition);
			}
			if (UIElementManager.Singleton.IsClicked("ContinuousButton"))
			{
				SentinelsLevel.IsContinuousMode = true;
				Global.LoadLevelWithTransition("Level1", LoadTransition);
			}

			// These run every frame so the overlays follow the streaming progress. Both mode
			// buttons track the same scene.
			AddLoadTransition("TutorialLevel", UIElementManager.Singleton.Element("TutorialButton"));
			AddLoadTransition("Level1", UIElementManager.Singleton.Element("BuildPhaseButton"));
			AddLoadTransition("Level1", UIElementManager.Singleton.Element("ContinuousButton"));
		}
	}

	void OnGUI()
	{
		// In Unity's immediate-mode GUI a lower depth draws on top, so depth 10 puts this menu
		// behind GUI drawn at lower depths.
		GUI.depth = 10;
		Global.StartTopLevelOnGUI();
		UIScaler.Enable();
		Global.EndTopLevelGUI(UIElementManager.Singleton);
	}

	internal static void LaunchOptionsPopup()
	{
		// The body delegate writes the sliders straight back into the shared volume options on
		// every GUI pass, each in the range 0 to 1. Word wrap is off so the labels stay on one
		// line.
		UIPopupWindow popup = UIPopupWindow.NewPopupWindowInfo("Options");
		popup.DelegateOnGUIForBody = delegate(UIPopupWindow window)
		{
			Global.GUILayoutCenterHorizontal(delegate
			{
				GUILayout.BeginVertical(GUILayout.Width(UIScaler.X(0.5f)));
				GUIStyle ts = new GUIStyle(GUI.skin.label);
				ts.wordWrap = false;
				
				Global.GUILayoutCenterHorizontal(delegate
				{
					GUILayout.Label("Master Volume", ts);
					GUILayout.FlexibleSpace();
					BaseGameManager.OptionsMasterVolume.Value = GUILayout.HorizontalSlider(BaseGameManager.OptionsMasterVolume.Value, 0f, 1f, GUILayout.Width(UIScaler.X(0.15f)));
				});
				Global.GUILayoutCenterHorizontal(delegate
				{
					GUILayout.Label("Music Volume", ts);
					GUILayout.FlexibleSpace();
					BaseGameManager.OptionsMusicVolume.Value = GUILayout.HorizontalSlider(BaseGameManager.OptionsMusicVolume.Value, 0f, 1f, GUILayout.Width(UIScaler.X(0.15f)));
				});
				GUILayout.EndVertical();
			});
		};
	}
}
