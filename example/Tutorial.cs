// The host's part: the TutorialLevel scene (Level1's content with the tutorial on the level object) and the
// Translator every level scene holds, reading the game's text file (Translations.txt, shipped beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

static partial class Scenes
{
	static void TutorialLevel()
	{
		Level1();
		LevelInfo(GameObject.Find("LevelInfo"), "TutorialLevel");
		SentinelsLevelTutorial tutorial = GameObject.Find("Level").AddComponent<SentinelsLevelTutorial>();
		// Continuous from the second wave; Alpha brings structures at wave 2, micro structures and the energy special at
		// wave 3; Beta arrives at wave 2.
		tutorial.WaveToSwitchToContinuousMode = 2;
		tutorial.CommanderAvailability = new List<Commander.AvailabilityWaveOffset>
		{
			new Commander.AvailabilityWaveOffset { BaseWave = 1, StructuresWaveOffset = 1, MicroStructuresWaveOffset = 2, CommanderTurretWaveOffset = 1, EnergySpecialWaveOffset = 2 },
			new Commander.AvailabilityWaveOffset { BaseWave = 2 },
		};
	}

	/// The Translator of a level scene, its text asset read from the game's text file.
	static void Translator()
	{
		Translator translator = Make("Translator", null, typeof(Translator)).GetComponent<Translator>();
		translator.KeyedStringsFromTXTFile.TextFile = new TextAsset(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Translations.txt")));
	}
}
