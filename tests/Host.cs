using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// Runs the example host in its own process (opening firstScene if given) with the given commands (one per separator) on
/// standard input, the game server at serverUrl when given, and returns what it printed.
static class Host
{
	public static string Run(string commands, string prefsFile = null, string firstScene = null, string serverUrl = null, char separator = ';')
	{
		ProcessStartInfo info = new ProcessStartInfo("dotnet", System.IO.Path.Combine(AppContext.BaseDirectory, "example.dll") + (firstScene == null ? "" : " " + firstScene))
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory
		};
		info.Environment["PLAYERPREFS_FILE"] = prefsFile ?? System.IO.Path.GetTempFileName();
		info.Environment["RANDOM_SEED"] = "2";
		if (serverUrl != null) info.Environment["GAME_SERVER_URL"] = serverUrl;
		using (Process p = Process.Start(info))
		{
			p.StandardInput.Write(commands.Replace(separator, '\n') + "\n");
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}

	/// Loads the scene in this process as the host registers it and runs its first three frames; Unload leaves it.
	public static void Load(string scene)
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", System.IO.Path.GetTempFileName());
		Type.GetType("Scenes, example").GetMethod("Register").Invoke(null, null);
		UnityEngine.Application.LoadLevel(scene);
		for (int i = 0; i < 3; i++) UnityEngine.Player.Frame();
	}

	public static void Unload()
	{
		UnityEngine.Player.AddLevel("Empty", () => { });
		UnityEngine.Application.LoadLevel("Empty");
		UnityEngine.Player.Frame();
	}

	/// The lines of the last `screen` printout.
	public static string LastScreen(string output) { return output.Substring(output.LastIndexOf("screen:")); }

	/// Each `screen` printout, in order.
	public static string[] Screens(string output) { return output.Split("screen:").Skip(1).ToArray(); }

	/// The damage numbers that popped up over hit creeps, in popups of the name given (a weapon's hit by default).
	public static int[] Popups(string screen, string name = @"PopupText_\d+")
	{
		return Regex.Matches(screen, "text " + name + @": (\d+)\n").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
	}
}
