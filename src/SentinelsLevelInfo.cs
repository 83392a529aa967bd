using System;
using System.Text;
using LandaVel;
using UnityEngine;

/// <summary>
/// Describes one playable level: its scene, tip text and the saved high scores for each mode.
/// </summary>
public class SentinelsLevelInfo : ObjectInfo
{
	/// <summary>
	/// Name of the Unity3D level/scene to launch to start this level
	/// </summary>
	public string LevelSceneName;

    public Translator.Translation LevelTip = new Translator.Translation();
	/// <summary>
	/// Regular PlayerProgress transient container.  This field is
	/// populated on Start from the stored progress data
	/// </summary>
	[NonSerialized]
	public PlayerProgress AllProgress = new PlayerProgress();
	[Serializable]
	public class PlayerProgress
	{
		[Serializable]
		public class Mode
		{
			/// <summary>
			/// Most amount of bounty score earned in the level
			/// </summary>
			public int HighestScore;

			/// <summary>
			/// Most creep baits survived through a wave
			/// </summary>
			public int MostCreepBaitsSurvived;
		}

		/// <summary>
		/// Player progress score data when in full endless mode
		/// </summary>
		public Mode ContinuousModePlayerProgress = new Mode();
		/// <summary>
		/// Player's progress score data when in normal build phase mode.  This is what is
		/// primarily used when scoring for the overall player scoring in the whole game.
		/// </summary>
		public Mode BuildPhaseModePlayerProgress = new Mode();
	}

	public bool SupportBuildMode = true;
	public bool SupportContinuousMode = true;
	/// <summary>
	/// Key used in PlayerPrefs that stores data about how the
	/// player did in completing this level
	/// </summary>
	public string ProgressKey
	{
		// The key depends on the scene name, so renaming the scene orphans previously saved
		// progress.
		get { return "SentinelsPlayerProgress" + LevelSceneName; }
	}

	/// <summary>
	/// Simple data accessor to make accessing the record for the currently set
	/// mode (BuildPhase vs Continuous) when playing
	/// </summary>
	public PlayerProgress.Mode CurrentPlayerProgress
	{
		get
		{
			// Reads a static flag, so the result follows whichever mode was last launched, not a
			// per-level setting.
			if (SentinelsLevel.IsContinuousMode)
				return AllProgress.ContinuousModePlayerProgress;
			else
				return AllProgress.BuildPhaseModePlayerProgress;
		}
	}

	/// <summary>
	/// Sent the current AllProgress data to the player's preferred storage 
	/// option implementation for storing this information.
	/// </summary>
	public void SaveProgress()
	{
		// Overwrites the whole record for both modes at once, so AllProgress must be loaded first
		// or older scores are lost.
		PlayerPrefs.SetString(ProgressKey, Global.PackForStringStorage(AllProgress));
	}

	/// <summary>
	/// Retrieves the player's preferred storage system for this level's
	/// progress, and if available, populates the AllProgress container
	/// </summary>
	void LoadProgress()
	{
		string progress = PlayerPrefs.GetString(ProgressKey);
		// An empty or missing entry, or one that fails to unpack, keeps the default zeroed
		// progress.
		if (!string.IsNullOrEmpty(progress))
		{
			PlayerProgress restored = Global.UnpackFromStringStorage<PlayerProgress>(progress);
			if (restored != null)
				AllProgress = restored;
		}
	}



	public bool IsDownloading
	{
		// Streaming progress is normalized to 0..1, so a level counts as downloading until it is
		// fully streamed.
		get { return DownloadProgress < 1f; }
	}

	/// <summary>
	/// Normalized location along the way of streaming in the previous mentioned level
	/// </summary>
	public float DownloadProgress
	{
		get
		{
			return Application.GetStreamProgressForLevel(LevelSceneName);
		}
	}

	/// <summary>
	/// The player can only play this level when this is true
	/// </summary>
	public bool IsPlayable
	{
		get 
		{ 
			if (IsDownloading)
				return false;

			return true;
		}
	}

	void Start()
	{
		LoadProgress();
	}

	public void OnGUIListBlock(bool isSelected)
	{
		float blockSize = UIScaler.X(0.15f);

		Color tint = Color.white;
		if (!isSelected)
			tint *= 0.75f;

		// Unselected blocks are drawn at 75% brightness to set the selected one apart.
		Global.GUIColorize(tint, delegate
		{
			GUILayout.Box(Icon, GUILayout.Width(blockSize), GUILayout.Height(blockSize));
		});

	}

	public void OnGUISelectedInfo()
	{
		BaseGameManager.GUILayoutLabelByGUICast(Name, "Title");
		BaseGameManager.GUILayoutLabelByGUICast(Description, "Description");

		GUILayout.FlexibleSpace();

        if (LevelTip.IsSet)
        {
            BaseGameManager.GUILayoutLabelByGUICast("Tip", "Number");
            BaseGameManager.GUILayoutLabelByGUICast(LevelTip, "SmallDescription");
        }
	}

	public void Launch(bool isContinuousMode)
	{
		SentinelsLevel.IsContinuousMode = isContinuousMode;
		// The info object survives the scene load so the running level can still reach it and its
		// progress.
		DontDestroyOnLoad(gameObject);
		Global.LoadLevelWithTransition(LevelSceneName);
	}
}
