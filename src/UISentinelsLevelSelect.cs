/*
 * Shows the level-select screen and submits the combined high-score stats. Start registers
 * OnGUIDelegate with the game manager and gives the Levels list to a single-select list widget
 * that always keeps a selection. Each GUI pass draws the level list, the selected level's info,
 * one mode box per supported mode, and the score totals. On the first Update, SubmitScore adds up
 * a tenth of each level's stored high scores for each mode. It submits the build-phase, continuous
 * and overall totals, and the bottom band shows the same numbers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LandaVel;

public class UISentinelsLevelSelect : AdvancedMonoBehavior
{
	public List<SentinelsLevelInfo> Levels = new List<SentinelsLevelInfo>();
	GUIInlineListSelectionHandler<SentinelsLevelInfo> LevelSelector = new GUIInlineListSelectionHandler<SentinelsLevelInfo>();

    void Start()
    {
        GameManager.Singleton.DelegatesOnGUI.Add(OnGUIDelegate);

		LevelSelector.ObjectList = Levels;
		LevelSelector.SettingsKey = "SentinelsLevelSelectionList";
		LevelSelector.ListSelectionHandler.IsMultiselectActive = false;
		LevelSelector.ListSelectionHandler.IsRequireSelection = true;
		LevelSelector.IsSeperatorOverlayActive = false;
		ReplaceWithInstances(Levels);
    }

	SentinelsLevelInfo SelectedLevel
	{
		get
		{
			if (LevelSelector.SelectedList.Count > 0)
				return LevelSelector.SelectedList[0];
			return null;
		}
	}

	void AddModeBox(bool isContinuous)
	{
		GUILayout.BeginVertical(GUI.skin.box, GUILayout.Width(UIScaler.X(0.2f)));
		BaseGameManager.GUILayoutLabelByGUICast(isContinuous ? "Continuous Mode" : "Build Phase Mode", "Title");
		// Starts from the build-phase record and switches to the continuous record only for the
		// continuous box.
		int highScore = SelectedLevel.AllProgress.BuildPhaseModePlayerProgress.HighestScore;
		if (isContinuous)
			highScore = SelectedLevel.AllProgress.ContinuousModePlayerProgress.HighestScore;
		string score = "High Score: ";
		score += Global.FormatForScore(highScore);
		BaseGameManager.GUILayoutLabelByGUICast(score, "Number");

		Global.GUILayoutCenterHorizontal(delegate
		{
			if (SelectedLevel)
			{
				bool canPlay = SelectedLevel.IsPlayable;
				string play = "GO";
				// When the level is playable the GO button launches it in this box's mode.
				// Otherwise the box shows the download percentage, taken from the normalised 0 to
				// 1 progress.
				if (canPlay)
				{
					if (BaseGameManager.GUIButtonByGUICast(play, "MenuButton"))
						SelectedLevel.Launch(isContinuous);
				}

				else if (SelectedLevel.IsDownloading)
					GUILayout.Label("Downloading " + (int)(SelectedLevel.DownloadProgress * 100) + "%");
				else
					GUILayout.Label("Unnavailable");
			}
		});

		GUILayout.EndVertical();
	}

	bool ScoreSubmitted;
	int ScoreContinuous;
	int ScoreBuildPhase;
	int OverallScore
	{
		get { return ScoreBuildPhase + ScoreContinuous; }
	}
	/// <summary>
	/// Each level's high score is cut to an int after taking 10%, before the sum. Build-phase highs
	/// of 1234 and 999 give 123 + 99 = 222. The totals are added with +=, so a second call would
	/// double them; the ScoreSubmitted guard in Update stops that.
	/// </summary>
	void SubmitScore()
	{
		foreach (SentinelsLevelInfo info in Levels)
		{
			ScoreContinuous += (int)(info.AllProgress.ContinuousModePlayerProgress.HighestScore * 0.1f);
		}
		foreach (SentinelsLevelInfo info in Levels)
		{
			ScoreBuildPhase += (int)(info.AllProgress.BuildPhaseModePlayerProgress.HighestScore * 0.1f);
		}
		Debug.Log("scoreContinuous=" + ScoreContinuous);
		Debug.Log("scoreBuildPhase=" + ScoreBuildPhase);
		Stat.Submit(Sentinels.StatScorePrefix + "BuildPhase", ScoreBuildPhase);
		Stat.Submit(Sentinels.StatScorePrefix + "Continuous", ScoreContinuous);
		// The overall stat is the sum of the two mode totals.
		Stat.Submit(Sentinels.StatScorePrefix, OverallScore);
	}

	void Update()
	{
		if (!ScoreSubmitted)
		{
			SubmitScore();
			ScoreSubmitted = true;
		}
	}

    void OnGUIDelegate()
    {
        UIScaler.Enable();

		// The list delegate is set again on every GUI pass. It dims every block except the
		// selected one.
		LevelSelector.DelegateListHandler = delegate(SentinelsLevelInfo objInfo)
		{
			if (objInfo)
			{
				objInfo.OnGUIListBlock(LevelSelector.SelectedList.Contains(objInfo));
			}
		};
		// The screen is cut into bands given as fractions of its size: list from 0.2 for 0.3 of
		// the height, info from 0.41, mode boxes from 0.7, and scores from 0.91 to the bottom.
		GUILayout.BeginArea(new Rect(UIScaler.X(0), UIScaler.Y(0.2f), UIScaler.X(1), UIScaler.Y(0.3f)));
		Global.GUILayoutCenterHorizontal(delegate
		{
			LevelSelector.OnGUI();
		});
		GUILayout.EndArea();
      
		Rect rectInfo = new Rect(UIScaler.X(0.1f), UIScaler.Y(0.41f), UIScaler.X(0.8f), UIScaler.Y(0.25f));
		GUILayout.BeginArea(rectInfo, GUI.skin.box);
		{
			if (SelectedLevel)
				SelectedLevel.OnGUISelectedInfo();
		}
		GUILayout.EndArea();

		Rect rect = new Rect(UIScaler.X(0.0f), UIScaler.Y(0.7f), UIScaler.X(1), UIScaler.Y(0.2f));
		GUILayout.BeginArea(rect);
		if (SelectedLevel)
		{
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			AddModeBox(false);
			// The build-phase box is always drawn, and the continuous box only when the level
			// supports that mode. The flexible spaces on every side keep the boxes centred.
			if (SelectedLevel.SupportContinuousMode)
			{
				GUILayout.FlexibleSpace();
				AddModeBox(true);
			}
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		}
		GUILayout.EndArea();

		Rect rectScore = new Rect(UIScaler.X(0.0f), UIScaler.Y(0.91f), UIScaler.X(1), UIScaler.Y(0.09f));
		GUILayout.BeginArea(rectScore);
		GUILayout.BeginVertical();
		Global.GUILayoutCenterHorizontal(delegate
		{
			// These show the fields filled by SubmitScore, so they read zero until the first
			// Update has run.
			BaseGameManager.GUILayoutLabelByGUICast("Build Phase Score: " + Global.FormatForScore(ScoreBuildPhase), "Number");
			GUILayout.FlexibleSpace();
			BaseGameManager.GUILayoutLabelByGUICast("Overall Score: " + Global.FormatForScore(OverallScore), "Number");
			GUILayout.FlexibleSpace();
			BaseGameManager.GUILayoutLabelByGUICast("Continous Mode Score: " + Global.FormatForScore(ScoreContinuous), "Number");
		});
		Global.GUILayoutCenterHorizontal(delegate
		{
			BaseGameManager.GUILayoutLabelByGUICast("(Score calculated as 10% of level scores combined)", "SmallDescription");
		});
		GUILayout.EndVertical();
		GUILayout.EndArea();
    }
}
