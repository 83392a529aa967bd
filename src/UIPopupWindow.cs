using System.Collections.Generic;
using UnityEngine;
using LandaVel;

/// <summary>
/// A window drawn inside BaseGameManager.OnGUI: title, body text, body delegate and the buttons of
/// its base type. A button or ForceComplete calls OnCompleteDelegate and destroys the window.
/// </summary>
public class UIPopupWindow : AdvancedMonoBehavior
{
	public enum EBaseType { Ok, YesOrNo, Custom }

	public delegate void DPopupWindow(UIPopupWindow window);

	// Every window registers itself here on Awake; BaseGameManager prunes the destroyed ones.
	public static List<UIPopupWindow> Popups = new List<UIPopupWindow>();

	public static List<UIPopupWindow> ActivePopups { get { return Popups.FindAll(delegate(UIPopupWindow p) { return p && p.Active; }); } }

	// The newest active window has the focus.
	public static UIPopupWindow FocusWindow
	{
		get
		{
			List<UIPopupWindow> active = ActivePopups;
			return active.Count > 0 ? active[active.Count - 1] : null;
		}
	}

	// A window already open is reason enough not to open another.
	public static bool IsBadTimeForANewPopup { get { return ActivePopups.Count > 0; } }

	public EBaseType BaseType;
	public bool Active = true;
	public Translator.Translation TitleText = new Translator.Translation();
	public Translator.Translation BodyText = new Translator.Translation();
	internal bool UserAccepted;
	internal DPopupWindow DelegateOnGUIForBody;
	internal DPopupWindow OnCompleteDelegate;

	/// <summary>
	/// Made from BaseGUIResources.DefaultPopupWindow when it is set, else on a new GameObject.
	/// </summary>
	public static UIPopupWindow NewPopupWindow(EBaseType baseType)
	{
		UIPopupWindow window;
		if (BaseGameManager.Singleton && BaseGameManager.Singleton.BaseGUIResources.DefaultPopupWindow)
			window = Get<UIPopupWindow>((GameObject)Instantiate(BaseGameManager.Singleton.BaseGUIResources.DefaultPopupWindow.gameObject));
		else
			window = new GameObject("UIPopupWindow").AddComponent<UIPopupWindow>();
		window.BaseType = baseType;
		return window;
	}

	public static UIPopupWindow NewPopupWindowInfo(string title)
	{
		UIPopupWindow window = NewPopupWindow(EBaseType.Ok);
		window.TitleText.Text = title;
		return window;
	}

	public static UIPopupWindow NewPopupWindowInfo(string title, string body)
	{
		UIPopupWindow window = NewPopupWindowInfo(title);
		window.BodyText.Text = body;
		return window;
	}

	void Awake()
	{
		Popups.Add(this);
	}

	/// <summary>
	/// Calls OnCompleteDelegate and closes the window; the only way a Custom window closes.
	/// </summary>
	public void ForceComplete()
	{
		Active = false;
		if (OnCompleteDelegate != null)
			OnCompleteDelegate(this);
		Destroy(gameObject);
	}

	void Complete(bool accepted)
	{
		UserAccepted = accepted;
		ForceComplete();
	}

	/// <summary>
	/// Draws the window in the middle of the screen with GUILayout, in PopupWindowSkin when it is set.
	/// </summary>
	internal void OnGUIManagedFakeWindow()
	{
		GUISkin previousSkin = GUI.skin;
		if (BaseGameManager.Singleton && BaseGameManager.Singleton.BaseGUIResources.PopupWindowSkin)
			GUI.skin = BaseGameManager.Singleton.BaseGUIResources.PopupWindowSkin;

		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		GUILayout.FlexibleSpace();
		Global.GUILayoutCenterHorizontal(delegate
		{
			GUILayout.BeginVertical(GUI.skin.window);
			if (TitleText.IsSet)
				GUILayout.Label(TitleText.Text);
			if (BodyText.IsSet)
				GUILayout.Label(BodyText.Text);
			if (DelegateOnGUIForBody != null)
				DelegateOnGUIForBody(this);

			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			if (BaseType == EBaseType.Ok)
			{
				if (GUILayout.Button("Ok"))
					Complete(true);
			}
			else if (BaseType == EBaseType.YesOrNo)
			{
				if (GUILayout.Button("Yes"))
					Complete(true);
				if (GUILayout.Button("No"))
					Complete(false);
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		});
		GUILayout.FlexibleSpace();
		GUILayout.EndArea();

		GUI.skin = previousSkin;
	}
}
