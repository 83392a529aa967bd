// The host's part: the UISentinelsLevelSelect scene and the SentinelsLevelInfo of each level, the prefab the level
// select lists and the object each level's scene holds.
using UnityEngine;

static partial class Scenes
{
	/// Gives the object the info of a level (the one it holds, or a new one): its scene, name, description, tip and a
	/// blank icon named after the scene.
	static SentinelsLevelInfo LevelInfo(GameObject go, string scene)
	{
		SentinelsLevelInfo info = go.GetComponent<SentinelsLevelInfo>();
		if (!info) info = go.AddComponent<SentinelsLevelInfo>();
		info.LevelSceneName = scene;
		info._Icon = Blank(scene + "Icon");
		if (scene == "TutorialLevel")
		{
			info.Name = new Translator.Translation("Tutorial");
			info.Description = new Translator.Translation("Learn to build structures and lead commanders.");
			info.LevelTip = new Translator.Translation("Follow the popups: each one shows the next step.");
		}
		else
		{
			info.Name = new Translator.Translation("Level 1");
			info.Description = new Translator.Translation("Hold the city's shield through three waves.");
			info.LevelTip = new Translator.Translation("Build turrets where the paths meet.");
		}
		return info;
	}

	static SentinelsLevelInfo LevelInfoPrefab(string scene) { return LevelInfo(Prefab(scene + "Info"), scene); }

	static void LevelSelect()
	{
		Common();
		UISentinelsLevelSelect select = Make("LevelSelect", null, typeof(UISentinelsLevelSelect)).GetComponent<UISentinelsLevelSelect>();
		select.Levels.Add(LevelInfoPrefab("Level1"));
		select.Levels.Add(LevelInfoPrefab("TutorialLevel"));
	}
}
