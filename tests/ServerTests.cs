/*
 * Runs the host against a local GameServer, with a new one for each test on a port found by a
 * probe listener and a users file of two users. Run passes the server's URL and uses newline as
 * the command separator, because commands such as the login hold semicolons. Post uses the game's
 * form protocol to set up server state before a run. Dispose stops the server after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using LandaVel;
using Xunit;

/// User profiles, the game server, server messages and the portal: each test runs the host against a game server
/// stand-in of its own on a free port, which knows Ann (1, friends 2 and 3) and Bob (2); user 3 is unknown to it.
public class ServerTests : IDisposable
{
	/// <summary>
	/// Sends "key1;1" to StandardDirector's PutLocalUserID, which logs in user 1. Each command sits
	/// on its own line because the payload holds ';'.
	/// </summary>
	const string Login = "frames 3\nsend StandardDirector PutLocalUserID key1;1\n";
	readonly GameServer Server;

	public ServerTests()
	{
		string users = System.IO.Path.GetTempFileName();
		// Each line holds the user ID, a second number, the name, an empty field and the friend
		// IDs separated by spaces.
		File.WriteAllLines(users, new[] { "1;1001;Ann Example;;2 3", "2;1002;Bob Example;;1" });
		// Binding port 0 lets the system pick a free port, which is released again so the server
		// can bind it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Server = new GameServer(port, users);
		Server.Start();
	}

	public void Dispose() { Server.Stop(); }

	string Run(string commands, string prefs = null) { return Host.Run(commands, prefs, null, Server.Url, '\n'); }

	/// Posts a form to the server as PHPHandler does: pairs of field name and value.
	string Post(params string[] fields)
	{
		List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
		// Fields must come in name and value pairs. An odd count makes fields[i + 1] throw.
		for (int i = 0; i < fields.Length; i += 2)
			form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
		using (HttpClient client = new HttpClient())
			return client.PostAsync(Server.Url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
	}

	[Fact]
	public void EachDataBlockIsSavedUnderItsOwnKeyAndLoadedAtTheNextStart()
	{
		string prefs = System.IO.Path.GetTempFileName();
		// The 200 frames give login time to fetch and save the data blocks.
		Run(Login + "frames 200\nquit", prefs);
		string saved = File.ReadAllText(prefs);
		foreach (string block in new[] { "_core", "_achievements", "_prefs" })
			Assert.Contains("LocalUserData" + block + "\t", saved);
		// A second run with the same prefs and no login must load each of the three blocks from
		// them.
		Assert.Equal(3, Regex.Matches(Run("frames 3\nquit", prefs), "User data deserialized from player prefs").Count);
	}

	[Fact]
	public void LoginFetchesTheUserAndFriendsAndPutsTheBlockTheClientMayAlter()
	{
		string first = Run(Login + "frames 200\nquit");
		Assert.Contains("Received user info for ID=1, Name=Ann Example", first);
		Assert.Contains("Received user info for ID=2, Name=Bob Example", first);
		Assert.Contains("Set user data block complete=", first);
		// The first run puts the block the client may alter on the server. The second run reads
		// _prefs back from it.
		string again = Run(Login + "frames 200\nquit");
		Assert.Contains("Data successfully deserialized from server<SerializedDataBlock Status=LoadedFromServer, User=<User Name: Ann Example, ID=1>, FieldName=_prefs>", again);
	}

	[Fact]
	public void ACorruptBlockIsDiscardedAndAnUnknownUserIsAskedForOnce()
	{
		// Six arbitrary bytes are stored as _core on the server and as _achievements in the prefs.
		// Neither can be deserialized, and the game must log the discard without throwing.
		Post("action", "EN_PutUserDataBlock", "UserIDTarget", "1", "ColumnName", "_core", "Data", Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6 }));
		string prefs = System.IO.Path.GetTempFileName();
		File.WriteAllText(prefs, "LocalUserData_achievements\t" + Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6 }) + "\n");
		string output = Run(Login + "frames 400\nquit", prefs);
		Assert.Contains("have no choice but to discard it.<SerializedDataBlock Status=LoadedFromServer, User=<User Name: Ann Example, ID=1>, FieldName=_core>", output);
		Assert.DoesNotContain("exception:", output);
		Assert.DoesNotContain("Data successfully deserialized from server<SerializedDataBlock Status=LoadedFromServer, User=<User Name: Ann Example, ID=1>, FieldName=_core>", output);
		// User 3 is Ann's friend but missing from the users file. Though no answer comes, it is
		// requested only once.
		Assert.Single(Regex.Matches(output, "Requesting User info for ID 3"));
	}

	[Fact]
	public void NamesInUseAreLookedUpOnceAndKeepTheirIDs()
	{
		string output = Run(Login + "frames 700\nquit");
		Assert.Single(Regex.Matches(output, "EnumeratedStringsLookup for entries=ActionAttemptToBeat;UnknownType;"));
		// IDs are given in order of first lookup, so ActionAttemptToBeat gets 1 and UnknownType
		// gets 2.
		Assert.Contains("EN_EnumeratedStringLookup=ActionAttemptToBeat;1;UnknownType;2", output);
	}

	[Fact]
	public void AServerMessageIsShownToThePlayerOnce()
	{
		// The answer is a name and ID separated by ';', so field 1 is the ID.
		string id = Post("action", "EN_EnumeratedStringLookup", "entries", "UnknownType;").Split(';')[1];
		ServerMessage message = new ServerMessage { MessageTitle = "Maintenance", MessageBody = "Back at noon", GameID = int.Parse(id), UserID = 2 };
		// The message is stored in op_messages. The first login must show it, and a second login
		// must not.
		Post("action", "EN_SubmitOperation", "LocalUserID", "2", "TypeID", id, "Data", Global.PackForStringStorageDynamicClass(message), "Table", "op_messages", "ItemID", "0");
		string screen = Host.LastScreen(Run(Login + "frames 400\nscreen\nquit"));
		Assert.Contains("label: Maintenance\n", screen);
		Assert.Contains("label: Back at noon\n", screen);
		Assert.DoesNotContain("Maintenance", Host.LastScreen(Run(Login + "frames 400\nscreen\nquit")));
	}

	[Fact]
	public void ThePortalIsAskedToCallBackAndItsUserIsTaken()
	{
		// Sends the portal's callback with the payload "7|ann|tok1". The game must first ask the
		// page to start the portal's API, then take the callback without an exception.
		string output = Run("frames 3\nsend Kongregate OnKongregateAPILoaded 7|ann|tok1\nframes 3\nquit");
		Assert.Contains("ExternalEval if(typeof(kongregateUnitySupport) != 'undefined'){ kongregateUnitySupport.initAPI('Kongregate', 'OnKongregateAPILoaded');}", output);
		Assert.Contains("ON KONG", output);
		Assert.DoesNotContain("exception", output);
	}

	[Fact]
	public void WithTheServerStoppedRequestsFailAndTheGameGoesOn()
	{
		// The server is stopped before the run. Each request fails with a warning, and the level
		// still loads.
		Server.Stop();
		string output = Run(Login + "frames 200\nclick BuildPhaseButton\nframes 5\nquit");
		Assert.Contains("warning: Request to " + Server.Url + " failed", output);
		Assert.Contains("Transitioning to Level1", output);
	}
}
