/*
 * Holds scene-wide game settings: tier scalers for cost, blast radius, creep power and damage,
 * per-resolution fonts, screen-relative font sizes, and a difficulty level kept in player prefs.
 * Other code reaches it through the static Singleton. Changing Difficulty notifies the handlers in
 * DelegatesDifficultyLevelChanged.
 */
using UnityEngine;
using LandaVel;
using System;
using System.Security.AccessControl;
using System.Linq;

[AddComponentMenu("Sentinels/GameManager")]
public class GameManager : BaseGameManager {
	public ResolutionInfo[] Resolutions;
	public static string TagBuildPhaseOnly = "BuildPhaseOnly";
	public TierScaler SentryCostTierScaler = new TierScaler();
	public TierScaler BlastRadiusTierScaler = new TierScaler();
	
	public TierScaler CreepPowerScaler = new TierScaler();
	public TierScaler DamageTierScaler = new TierScaler();
	internal static Singleton<GameManager> _Singleton = new Singleton<GameManager>();
	internal static GameManager Singleton { get { return ((GameManager)_Singleton); } }
	/// <summary>
	/// The difficulty is stored under the key "Difficulty" with default 0, which is Easy.
	/// </summary>
	PlayerPrefsInt DifficultyPref = new PlayerPrefsInt("Difficulty",0);
	internal enum EDifficulty
	{
		Easy,		
		Medium,		
		Hard,		
		MaxIndex	
	}
	/// <summary>
	/// The general text is always shown, then one line for the current level; MaxIndex shows none.
	/// </summary>
	internal void OnGUIDifficultyHover() { 
		GUILayout.Label("The difficulty level influences how fast the enemy moves, enemy health/armor, how fast timers progress, as well as some other factors.  Generally, if you're finding you're breezing through a difficulty level, try a higher one.  There is no penalty to switching difficulty levels and it can be done at any time as long as you are not playing a match.  Also, your progress unlocking levels is not affected by difficulty level (you don't have to start over in your progression).");
		switch(Difficulty) {
			case EDifficulty.Easy: GUILayout.Label("The current difficulty, Novice, is designed to be very easy for all players, it's a relaxed pace with quick matches."); break;
			case EDifficulty.Medium: GUILayout.Label("The current difficulty, Adept, is designed to offer a challenge to intermediate players.  Dragons are not only faster and have more health, but will feature armor, so you have to hit them with big attacks to slow them.  Moderately skilled players will find a challenge here."); break;
			case EDifficulty.Hard: GUILayout.Label("The current difficulty, Master, is not for the feint of heart.  Dragons are fast and heavily armored, and take more damage to take down.  Skilled players should have little problem finding a challenge in this mode."); break;
		}		
	}
	internal EDifficulty Difficulty {
		get { return (EDifficulty) DifficultyPref.Value; }
		// The setter acts only when the value changes. Values at or above MaxIndex wrap to 0, so
		// setting MaxIndex (3) stores Easy. Handlers are called over an array copy, so a handler
		// may register or remove handlers while being notified.
		set { if(DifficultyPref.Value!=(int)value) {
				DifficultyPref.Value = (int) value; 
				if(DifficultyPref.Value >= (int)EDifficulty.MaxIndex) DifficultyPref.Value = 0;
				foreach(var it in DelegatesDifficultyLevelChanged.ToArray()) it();
			}
		}
	}
	[System.Serializable] public class ResolutionInfo {
		public int ResX;
		public int ResY;
		public Font[] Fonts;
	}
	
	/// <summary>
	/// These sizes are computed on every read from a fraction passed to UIScaler.X, ordered from
	/// largest to smallest.
	/// </summary>
	public static int FontSizeLarge {  get { return UIScaler.X(0.025f); } }
	public static int FontSizeNormal { get { return UIScaler.X(0.02f); } }
	public static int FontSizeSmall { get { return UIScaler.X(0.015f); } }
}
