// Stand-in for the game's own web server (the PHP backend that PHPHandler posts its forms to): an HTTP server on
// 127.0.0.1 that answers each action from what was posted to it, kept in memory while it runs. The users, their
// names, pictures and friends, which the social network would give it, come from a file of lines
// "id;facebookID;name;picURL;friendID friendID ...". Settings: GAME_SERVER_PORT (default 8080), GAME_SERVER_USERS.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public class GameServer
{
	class User
	{
		public int ID;
		public string FacebookID, Name, PicURL, SessionKey;
		public List<int> Friends = new List<int>();
	}

	class Operation
	{
		public int ID, TypeID, UserID;
		public string Data;
		public DateTime Created;
		// The users who have processed it and asked for it to be pruned from their list.
		public HashSet<int> DoneBy = new HashSet<int>();
	}

	const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
	static readonly char[] Semicolon = { ';' }, Comma = { ',' };

	readonly HttpListener Listener = new HttpListener();
	readonly Dictionary<int, User> Users = new Dictionary<int, User>();
	// Data blocks by "userID;column", base64 as posted.
	readonly Dictionary<string, string> Blocks = new Dictionary<string, string>();
	// Enumerated strings: each name gets the next ID the first time it is asked for.
	readonly Dictionary<string, int> Strings = new Dictionary<string, int>();
	readonly Dictionary<string, List<Operation>> Tables = new Dictionary<string, List<Operation>>();
	int LastOperationID;
	// Scores by "table;gameID", each user's last one; the games in ReverseSorted rank lower scores first.
	readonly Dictionary<string, Dictionary<int, int>> Scores = new Dictionary<string, Dictionary<int, int>>();
	readonly HashSet<string> ReverseSorted = new HashSet<string>();

	public string Url { get; private set; }

	public GameServer(int port, string usersFile)
	{
		Url = "http://127.0.0.1:" + port + "/";
		Listener.Prefixes.Add(Url);
		if (string.IsNullOrEmpty(usersFile))
			return;
		foreach (string line in File.ReadAllLines(usersFile))
		{
			string[] v = line.Split(';');
			if (v.Length < 4)
				continue;
			User user = new User { ID = int.Parse(v[0]), FacebookID = v[1], Name = v[2], PicURL = v[3] };
			if (v.Length > 4)
				user.Friends = v[4].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
			Users[user.ID] = user;
		}
	}

	static void Main()
	{
		GameServer server = new GameServer(int.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8080"), Environment.GetEnvironmentVariable("GAME_SERVER_USERS"));
		server.Start();
		Console.WriteLine("game server listening on " + server.Url);
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start()
	{
		Listener.Start();
		new Thread(Run) { IsBackground = true }.Start();
	}

	public void Stop()
	{
		Listener.Close();
	}

	void Run()
	{
		while (Listener.IsListening)
		{
			HttpListenerContext context;
			try { context = Listener.GetContext(); }
			catch (Exception) { return; }
			Serve(context);
		}
	}

	void Serve(HttpListenerContext context)
	{
		// Field names are case-sensitive: EN_TakeActionOnOperation posts both "action" and "Action".
		NameValueCollection form = new NameValueCollection(StringComparer.Ordinal);
		foreach (string field in List(new StreamReader(context.Request.InputStream).ReadToEnd(), new[] { '&' }))
		{
			string[] pair = field.Replace('+', ' ').Split(new[] { '=' }, 2);
			form.Add(Uri.UnescapeDataString(pair[0]), pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");
		}
		string reply;
		try { reply = Answer(form); }
		catch (Exception e)
		{
			context.Response.StatusCode = 400;
			reply = e.Message;
		}
		Console.WriteLine(form["action"] + " from user " + form["LocalUserID"] + ": " + (reply.Length > 80 ? reply.Substring(0, 80) + "..." : reply));
		byte[] bytes = Encoding.UTF8.GetBytes(reply);
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	static int Int(NameValueCollection form, string field)
	{
		return int.Parse(form[field], CultureInfo.InvariantCulture);
	}

	static string[] List(string value, char[] separator)
	{
		return (value ?? "").Split(separator, StringSplitOptions.RemoveEmptyEntries);
	}

	List<Operation> Table(string name)
	{
		if (!Tables.ContainsKey(name))
			Tables[name] = new List<Operation>();
		return Tables[name];
	}

	Operation Find(NameValueCollection form)
	{
		int id = Int(form, "TypeID");
		Operation op = Table(form["Table"]).Find(o => o.ID == id);
		if (op == null)
			throw new KeyNotFoundException("no operation " + id + " in " + form["Table"]);
		return op;
	}

	Dictionary<int, int> ScoresOf(string table, string game)
	{
		string key = table + ";" + game;
		if (!Scores.ContainsKey(key))
			Scores[key] = new Dictionary<int, int>();
		return Scores[key];
	}

	/// 1 for the best score of the game; the rank the value has, or would have, among the kept scores.
	int Rank(string table, string game, int value)
	{
		bool lowerFirst = ReverseSorted.Contains(table + ";" + game);
		return 1 + ScoresOf(table, game).Values.Count(v => lowerFirst ? v < value : v > value);
	}

	string Answer(NameValueCollection form)
	{
		User user;
		Users.TryGetValue(form["LocalUserID"] == null ? 0 : Int(form, "LocalUserID"), out user);
		string table = form["Table"];
		switch (form["action"])
		{
			case "EN_GetUserDataBlock":
				string block;
				return Blocks.TryGetValue(form["UserIDTarget"] + ";" + form["ColumnName"], out block) ? block : "";
			case "EN_PutUserDataBlock":
				Blocks[form["UserIDTarget"] + ";" + form["ColumnName"]] = form["Data"];
				return form["Data"].Length.ToString();
			case "EN_GetUser":
				User target;
				if (!Users.TryGetValue(Int(form, "UserIDTarget"), out target))
					return "N/A";
				return target.ID + ";" + target.FacebookID + ";" + target.Name + ";" + target.PicURL;
			case "EN_UpdateDatabase":
				if (user == null)
					return "N/A";
				user.SessionKey = form["SessionKey"];
				return user.ID.ToString();
			case "EN_GetFriends":
				// The asking user's own ID first, then the friends.
				return user == null ? "" : string.Join(";", new[] { user.ID }.Concat(user.Friends));
			case "EN_EnumeratedStringLookup":
				List<string> pairs = new List<string>();
				foreach (string name in List(form["entries"], Semicolon))
				{
					if (!Strings.ContainsKey(name))
						Strings[name] = Strings.Count + 1;
					pairs.Add(name + ";" + Strings[name]);
				}
				return string.Join(";", pairs);
			case "EN_SubmitScores":
				foreach (string entry in List(form["scores"], Comma))
				{
					string[] v = entry.Split(';');
					ScoresOf(form["databaseName"], v[0])[Int(form, "userID")] = int.Parse(v[1]);
				}
				return "";
			case "EN_ProcessSubmittedScores":
				int processed = 0;
				foreach (string game in List(form["gamesList"], Semicolon))
				{
					if (form["reverseSort"] == "1")
						ReverseSorted.Add(form["databaseName"] + ";" + game);
					else
						ReverseSorted.Remove(form["databaseName"] + ";" + game);
					processed += ScoresOf(form["databaseName"], game).Count;
				}
				return processed.ToString();
			case "EN_GetScoreRanksAndStandings":
				List<string> ranks = new List<string>();
				foreach (string game in List(form["gameIDs"], Semicolon))
				{
					int score;
					if (ScoresOf(form["tableName"], game).TryGetValue(Int(form, "userID"), out score))
						ranks.Add(game + ";" + Rank(form["tableName"], game, score) + ";" + ScoresOf(form["tableName"], game).Count);
				}
				return string.Join(",", ranks);
			case "EN_EstimateScoreStanding":
				return Rank(form["tableName"], form["gameID"], Int(form, "value")) + ";" + ScoresOf(form["tableName"], form["gameID"]).Count;
			case "EN_SubmitOperation":
				int itemID = Int(form, "ItemID");
				Operation op = Table(table).Find(o => o.ID == itemID);
				if (op == null)
				{
					op = new Operation { ID = ++LastOperationID, TypeID = Int(form, "TypeID"), UserID = user == null ? 0 : user.ID, Created = DateTime.UtcNow };
					Table(table).Add(op);
				}
				op.Data = form["Data"];
				return op.ID.ToString();
			case "EN_ServerGetAllOperationsForUserID":
				if (Int(form, "UserIDTarget") == -2)
				{
					// The asking user is done with the listed operations.
					List<int> done = List(form["ItemIDs"], Semicolon).Select(int.Parse).ToList();
					List<Operation> pruned = Table(table).FindAll(o => done.Contains(o.ID));
					pruned.ForEach(o => o.DoneBy.Add(Int(form, "LocalUserID")));
					return pruned.Count.ToString();
				}
				return string.Join(",", Table(table).Where(o => !o.DoneBy.Contains(Int(form, "UserIDTarget"))).Select(o => o.Data + ";" + o.ID));
			case "EN_GetOperationIDs":
				IEnumerable<Operation> ops = Table(table);
				if (form["TypeID"] != null)
					ops = ops.Where(o => o.TypeID == Int(form, "TypeID"));
				return string.Concat(ops.Reverse().Take(Int(form, "Limit")).Select(o => o.ID + ";"));
			case "EN_GetOperationByID":
				op = Find(form);
				User owner;
				Users.TryGetValue(op.UserID, out owner);
				return op.Data + ";" + (owner == null ? "N/A" : owner.Name) + ";" + op.Created.ToString(TimeFormat, CultureInfo.InvariantCulture) + ";" + DateTime.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture);
			case "EN_TakeActionOnOperation":
				op = Find(form);
				if (form["Data"] != null)
					op.Data = form["Data"];
				return op.ID.ToString();
			case "EN_GetNumOperations":
				return string.Join(",", List(form["TypeID"], Semicolon).Select(int.Parse).Select(type => type + ";"
					+ Table(table).Count(o => o.TypeID == type) + ";" + Table(table).Count(o => o.TypeID == type && user != null && o.UserID == user.ID)));
			default:
				throw new ArgumentException("unknown action " + form["action"]);
		}
	}
}
