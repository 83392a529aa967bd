/*
 * Keeps the game's users and their saved data in step with a remote server through PHPHandler form
 * requests whose replies come back as semicolon- and comma-delimited text. A scene singleton holds
 * the local user and any friends fetched, and each User owns SerializedDataBlocks that load from
 * PlayerPrefs first and then from the server. Update calls ValidateSettings on those blocks every
 * frame, moving them from Invalid to LoadedLocally to LoadedFromServer and saving changed groups
 * back. A static table maps names to server-assigned integer IDs, and Update resends unresolved
 * names every ten seconds. Score, operation and count requests need those IDs before their forms
 * can be filled.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using LandaVel;

using Action = PHPHandler.Action;

using Reference = Library.Reference;
using ReferenceImage = Library.Image;

/*
	Database Access Design Notes:
	 Basically what we are creating is a interprocess communication (IPC) mechanism
	  between the database and Unity that use GET/POST.  The general idea is the client
	  has several variables and when they change, the server is updated.  The actual
	  type and organization of data is up to the developer.
*/

[AddComponentMenu("Game Scripts/UserManager")]
public class UserManager : AdvancedMonoBehavior
{

	#region Variables
	
	/// <summary>
	/// Prefix for the column names of the blocks each User creates; the constructor appends
	/// "_core", "_achievements" and "_prefs" to it.
	/// </summary>
	public string DatabasePrefix;
	
	/// <summary>
	/// Returned by LibraryBaseURL outside test mode; the Editor variant below is returned whenever
	/// UseTestDirectories is true.
	/// </summary>
	public string _LibraryBaseURL;
	public string _LibraryBaseURLEditor;
	
	/// <summary>
	/// Stored as a float but read back through Ping, which truncates toward zero, so a stored 123.9
	/// reads as 123.
	/// </summary>
	private static float _PingTime;
	#region Ping

	internal static int Ping
	{
		get { return (int)_PingTime; }
		set { _PingTime = value; }
	}
	#endregion Ping

	/// <summary>
	/// Lazy cache filled by Singleton; it stays null until the first read finds or creates a
	/// manager.
	/// </summary>
	static UserManager _UserManagerSingleton = null;

	/// <summary>
	/// True in the editor, or when the page URL contains "Test/" (case-sensitive, so "test/" does
	/// not match). It selects LibraryBaseURL, sets Global.DebuggingActive in Start and shows the
	/// debug block in the tooltip.
	/// </summary>
	internal static bool UseTestDirectories
	{
		get
		{
			if (Application.absoluteURL.Contains("Test/"))
				return true;
			if (Application.isEditor)
				return true;
			return false;
		}
	}
	
	internal string LibraryBaseURL
	{
		get {	
			if (UseTestDirectories)	return _LibraryBaseURLEditor;
			return _LibraryBaseURL;
		}
	}
	
	/// <summary>
	/// Looks in the scene first; only when none is found, and the game manager has a
	/// DefaultUserManager, it clones that prefab, renames it and keeps it across scene loads. The
	/// result is cached, but under Unity's equality a destroyed manager compares as null and is
	/// searched for again. This can still return null, which callers such as LocalUser test for.
	/// </summary>
	internal static UserManager Singleton
	{
		get
		{
			if (_UserManagerSingleton == null)
			{
				_UserManagerSingleton = (UserManager)FindObjectOfType(typeof(UserManager));
				if (!_UserManagerSingleton && GameManager.Singleton && BaseGameManager.Singleton.DefaultUserManager)
				{
					_UserManagerSingleton = Get<UserManager> ((GameObject)Instantiate (BaseGameManager.Singleton.DefaultUserManager.gameObject));
					_UserManagerSingleton.name = "StandardDirector";
					DontDestroyOnLoad (_UserManagerSingleton);
				}
			}
			return _UserManagerSingleton;
		}
	}

	/// <summary>
	/// Shortcut for Singleton.LocalUser, which is always accessible
	/// </summary>
	internal static User LocalUser
	{
		// Null when no manager can be found or made, so static helpers like CheckLocalUserMessages
		// test it first.
		get
		{
			if (Singleton)	return Singleton._LocalUser;
			return null;
		}
	}
	#endregion Variables
	
	#region Enumerated Strings
	/// <summary>
	/// One name-to-ID pair; ID stays -1 until DictionaryLookupCallback fills it from the server,
	/// and ProcessorList is made only when first asked for.
	/// </summary>
	[Serializable]
	class EnumeratedString
	{
		internal string EntryName;
		internal int ID;
		internal List <ProcessEnumeratedIDObjectDelegate> ProcessorList;
	}

	/// <summary>
	/// Shared across all managers; entries are appended by GetEnumeratedString, and their IDs are
	/// filled by DictionaryLookupCallback.
	/// </summary>
	static List <EnumeratedString> EnumeratedStrings = new List<EnumeratedString>();
	/// <summary>
	/// Real time of the last lookup send; Update compares it against a ten-second gap.
	/// </summary>
	static float LastEnumeratedStringsUpdateRealtime;
	/// <summary>
	/// A linear search by Global.IsEqual. An unknown name is added with ID -1 and -1 is returned,
	/// so calling this is also how a name gets queued for the next EnumeratedStringsLookup. A null
	/// or empty name only warns, and is still registered.
	/// </summary>
	internal static int GetEnumeratedString (string entryName)
	{
		if (entryName == null || entryName.Length == 0) Debug.LogWarning ("Zero length string passed to GetEnumeratedString, this is almost assuredly a bug.");
		foreach (EnumeratedString str in EnumeratedStrings)
		{
			if (Global.IsEqual (str.EntryName, entryName))	
				return str.ID;
		}

		EnumeratedString newStr = new EnumeratedString ();
		newStr.EntryName = entryName;
		newStr.ID = -1;
		EnumeratedStrings.Add (newStr);

		return -1;
	}

	/// <summary>
	/// Returns the entry's list by reference so callers can add handlers to it. For an unknown name
	/// it registers the name and recurses once; the second call finds the new entry.
	/// </summary>
	internal static List <ProcessEnumeratedIDObjectDelegate> GetEnumeratedStringProcessorList (string name)
	{
		foreach (EnumeratedString str in EnumeratedStrings)
		{
			if (Global.IsEqual (str.EntryName, name))	
			{
				if (str.ProcessorList == null)
					str.ProcessorList = new List <ProcessEnumeratedIDObjectDelegate>();

				return str.ProcessorList;
			}
		}

		GetEnumeratedString (name);
		return GetEnumeratedStringProcessorList (name);
	}
	#region Enumerated String Processing
	internal delegate void ProcessEnumeratedIDObjectDelegate (object objectToProcess);
	/// <summary>
	/// Runs the processors of the first entry whose ID matches, in list order, and then stops. An
	/// id of -1 matches the first entry still awaiting lookup. Processors can be attached before
	/// the ID is known, but dispatch only finds them once the ID has arrived.
	/// </summary>
	internal static void EnumeratedStringProcessObject (int id, object o)
	{
		Debug.Log ("Processing object of type "+o.GetType ()+" with id="+id+", es="+GetEnumeratedString (id));

		foreach (EnumeratedString str in EnumeratedStrings)
		{
			if (id == str.ID)	
			{
				Debug.Log ("Found ID, processlist="+str.ProcessorList);
				if (str.ProcessorList != null)
				{
					Debug.Log ("Found ID, processlist="+str.ProcessorList.Count);
					foreach (ProcessEnumeratedIDObjectDelegate d in str.ProcessorList)
					{
						Debug.Log ("Processing "+o+" by "+d);
						d (o);
					}
				}
				return;
			}
		}
		// Reached only when no entry carries this ID, for example a GameID the server never
		// returned in a lookup.
		Debug.LogError ("ID "+id+" not found in enuerated strings, this must be completely registered before using this function");
	}
	#endregion Enumerated String Processing

	/// <summary>
	/// Reverse lookup that returns null for an unknown ID. Unlike the string overload, it never
	/// registers anything.
	/// </summary>
	internal static string GetEnumeratedString (int id)
	{
		foreach (EnumeratedString str in EnumeratedStrings)
		{
			if (str.ID == id)	
				return str.EntryName;
		}
		return null;
	}
	
	/// <summary>
	/// Displays error if enumerated string is not valid, this would
	/// happen if GetEnumeratedString is called but GetData is not
	/// completed.
	/// </summary>
	internal static int EnsureEnumeratedString (string entryName)
	{
		// The string overload registers an unknown name, so even an error here queues the name for
		// the next lookup.
		int entry = GetEnumeratedString (entryName);
		if (entry == -1)
			Debug.LogError (entryName+" was not available in the list of enumerated strings, you must call GetEnumeratedString and then wait until EnumeratedStringsReady is true before calling this");
		return entry;
	}
	
	/// <summary>
	/// True only when every entry has an ID; an empty list counts as ready. CheckLocalUserMessages
	/// waits on this.
	/// </summary>
	internal static bool EnumeratedStringsReady
	{
		get
		{
			foreach (EnumeratedString str in EnumeratedStrings)
			{
				if (str.ID == -1)
					return false;
			}
			return true;
		}
	}
	#endregion Enumerated Strings
	#region Serialized Data IO

	/// <summary>
	/// One named byte column belonging to one user, carried as base64 both to the server and to
	/// PlayerPrefs. Group turns the bytes into game values and back.
	/// </summary>
	public class SerializedDataBlock
	{
		/// <summary>
		/// Declaration order matters: IsValid compares with &gt;=, so LoadedFromServer also counts
		/// as valid.
		/// </summary>
		internal enum EStatus {Invalid, LoadedLocally, LoadedFromServer};
		internal EStatus Status;
		/// <summary>
		/// SaveDataToDatabase uploads only when this is true; of the three blocks User creates,
		/// only the prefs block sets it.
		/// </summary>
		internal bool ClientAlterable;
		/// <summary>
		/// When true, the block is loaded and validated for every user, not just the local one; the
		/// settings block sets it.
		/// </summary>
		internal bool AutoLoadForAllUsers;
		/// <summary>
		/// One-shot trigger: ValidateSettings clears it and then serializes and stores the group
		/// once. A server load and User.AllowSettingsToBeSaved arm it.
		/// </summary>
		internal bool AllowSettingsToBeSaved;
		internal bool NeededForServerProcessing = true;
		internal bool ReadingDataFailed;
		/// <summary>
		/// Set only when decoding threw while the request itself had no error. Once set,
		/// InvalidateLocalDataAndReload stops asking the server.
		/// </summary>
		internal bool DataAppearsCorrupt;
		
		private byte[] _Data;
		
		public string FieldName;

		private User _User;

		#region Constructors

		/// <summary>
		/// Assigns through the User property so the block registers itself in the user's
		/// SerializedDataBlocks.
		/// </summary>
		public SerializedDataBlock (string fieldName, User user)
		{
			FieldName = fieldName;
			User = user;
		}
		#endregion Constructors

		internal bool IsValid
		{
			get { return Status >= EStatus.LoadedLocally; }
		}
		#region ToString
		public override string ToString ()
		{
			return "<SerializedDataBlock Status="+Status
				+", User="+User
				+", FieldName="+FieldName+">";
		}
		#endregion ToString
		internal int Size
		{
			get
			{
				if (Data == null)	return 0;
				return Data.Length;
			}
		}
		/// <summary>
		/// The setter compares references, so assigning the same array after editing it in place
		/// does nothing. Otherwise it stores the value, uploads only if the block was already
		/// server-validated with the new data, and then always writes PlayerPrefs.
		/// </summary>
		public byte[] Data
		{
			set
			{
				if (value == _Data)	return;

				if (!IsValidatedFromServer)
					Debug.LogWarning ("Data block is being saved, but has not yet been validated from server.");

				_Data = value;

				if (IsValidatedFromServer)
					SaveDataToDatabase ();
				SaveLocal();
			}
			get
			{
				return _Data;
			}
		}

		/// <summary>
		/// Only the local user's blocks may be written; ValidateSettings also uses this to decide
		/// whether PlayerPrefs is read.
		/// </summary>
		public bool IsSavable
		{
			get
			{
				if (User != null && User == UserManager.LocalUser)
					return true;
				return false;
			}
		}

		#region Properties

		/// <summary>
		/// Keeps the user's block list in step, removing the block from the old user and adding it
		/// to the new one. Reassigning the same user is a no-op, so the block is not added twice.
		/// </summary>
		internal User User
		{
			get { return _User; }
			set
			{
				if (_User != value)
				{
					if (_User != null)
						_User.SerializedDataBlocks.Remove (this);
					
					_User = value;
					
					if (_User != null)
						_User.SerializedDataBlocks.Add (this);
				}
			}
		}
		#endregion Properties

		/// <summary>
		/// Needs both the server status and non-null bytes; a server reply that carried no data
		/// leaves Status at LoadedFromServer but this false.
		/// </summary>
		public bool IsValidatedFromServer
		{
			get 
			{ 
				if (Data == null)				return false;
				if (Status != EStatus.LoadedFromServer)		return false;
				return true;
			}
		}
		
		#region Notifications
		/// <summary>
		/// Calls every registered game-manager delegate with the owning user and skips null
		/// entries.
		/// </summary>
		void NotifyOfUpdatedData ()
		{
			foreach (BaseGameManager.DelegateUserDataUpdated d in GameManager.Singleton.DelegatesUserDataUpdated)
			{
				if (d != null)
					d (User);
			}
		}
		#endregion Notifications
		#region Procurement From Database
		
		public void AssureValidatedFromServer ()
		{
			if (!IsValidatedFromServer)
				InvalidateLocalDataAndReload();
		}
		
		
		/// <summary>
		/// Starting at -10 lets the first request through the two-second throttle: |0 - (-10)| =
		/// 10, which is not below 2.
		/// </summary>
		public float LastDataRequestTime = -10;

		public void InvalidateLocalDataAndReload()
		{
			if (User == null || User.ID == 0)
				return;
				
			// If the server gave us corrupt information, then time to just give up and go
			//  with what we have.
			if (DataAppearsCorrupt)	return;
			
			// This prevents a constant, continuous firing of data (which is default on a new user)
			//  shouldn't still be empty after this long
			if (Mathf.Abs (Time.time - LastDataRequestTime) < 2 && Data == null)
				return;

			// Stamped before sending, so a reply that leaves Data null holds off repeats for two
			// seconds; at time 5.0 after a request at 4.0 the gap is 1 and the call returns.
			LastDataRequestTime = Time.time;
			
			// We are about to get UserDataBlock no matter what
			_Data = null;
				
			// Our ability to get the data is contingent on non-null User and Database Handler
			if (PHPHandler.Singleton && User != null)
			{
				// The request names the target user and the column; the reply is handled by
				// ProcessGetUserDataBlock, and the last argument passes a key built from the field
				// and the user ID.
				WWWForm form = new WWWForm ();
				form.AddField ("UserIDTarget", System.Convert.ToString (User.ID));
				form.AddField ("ColumnName", FieldName);
				
				Debug.Log ("Requesting data for "+User+", Field="+FieldName);

				PHPHandler.Singleton.Request (form, PHPHandler.Action.EN_GetUserDataBlock, ProcessGetUserDataBlock, FieldName+User.ID);
			}
		}

		/// <summary>
		/// Callback receiver for get method.  Decodes the returned base64 data and deserializes it into the group.
		/// </summary>
		/// <param name="www"></param>
		void ProcessGetUserDataBlock (WWW www)
		{
			// Both flags are reset on every reply, so an earlier corrupt mark clears once a later
			// reply arrives.
			ReadingDataFailed = false;
			DataAppearsCorrupt = false;
			// A failed request leaves the block as it was, not validated, so it is asked for again.
			if (www.error != null)
			{
				ReadingDataFailed = true;
				return;
			}
			try
			{
				Debug.Log ("ProcessGetUserDataBlock for user "+User+", Data.length="+www.data.Length+", field="+FieldName+", data="+www.data);
				if (www.data != null)
				{
					// An empty reply decodes to a zero-length array rather than null, so it still
					// goes to Group.Deserialize. Malformed base64 throws here before Status
					// changes, leaving the old status in place.
					_Data = Convert.FromBase64String (www.data);
				}

				// Status is set before deserializing, so a group that fails to decode still counts
				// as loaded from the server, and the armed save flag lets ValidateSettings rewrite
				// it from the current group.
				Status = EStatus.LoadedFromServer;
				AllowSettingsToBeSaved = true;
				
				if (Data != null)
				{
					if (!Group.Deserialize (Data))
					{
						ReadingDataFailed = true;
						Debug.LogWarning ("Data block was not properly deserialized, have no choice but to discard it."+this);
					}
					else
					{
						Debug.Log ("Data successfully deserialized from server"+this);
						NotifyOfUpdatedData ();
					}
				}
				else
				{
					Debug.Log ("Data unnavailable, starting from scratch");
				}
			}
			catch
			{
				// Any exception lands here, including one from a null Group or from the base64
				// decoding above.
				ReadingDataFailed = true;
				Debug.LogWarning ("Deserialization failed, data is not valid "+this);
				if (www.error == null)
				{
					Debug.LogWarning ("The data block appeared to have loaded from the server properly, which means the server data is corrupt, which, umm, is bad "+this);
					DataAppearsCorrupt = true;
				}
			}
		}
		#region Saving
		
		//Stores whatever is in Data when calling Data.Set using userID, don't call this terminal-overkill, the data is saved automatically  It's not appropriate for a single userID to save data more than a few times, because it means they're playing a local copy of the game
		//Use PlayerPrefs to store the same information.  This is because if communication to the server becomes unlikely (weak connection, server is down, etc)
		//the user may lose progress.  Note, about 5 times per user is probably okay
		public void SaveLocal()
		{
			// ValidateSettings reads the same key back in the Invalid state; the key does not
			// include the user ID.
			string endResult = Convert.ToBase64String (Data);
				
			Debug.Log ("Saving to LocalUserData"+FieldName+", Data length="+Data.Length);
			// Each block writes a PlayerPrefs key of its own, named after its FieldName. A null
			// Data throws in ToBase64String.
			PlayerPrefs.SetString ("LocalUserData"+FieldName, endResult);
		}
		/// <summary>
		/// Returns early for a non-local user, a block that is not ClientAlterable, or user ID 0.
		/// It sends only non-empty data, as base64 in the Data field.
		/// </summary>
		public void SaveDataToDatabase()
		{
			Debug.Log ("SaveDataToDatabase for user "+User.ID+", Local="+User.IsLocalUser);
			
			if (User != null && !User.IsLocalUser)	return;
			if (!ClientAlterable)	return;
			if (User.ID == 0)	return;
			
			if (PHPHandler.Singleton && User != null && Data.Length > 0)
			{
				WWWForm form = new WWWForm();
				form.AddField ("UserIDTarget", System.Convert.ToString (User.ID));
				form.AddField ("ColumnName", FieldName);
				
				string endResult = Convert.ToBase64String (Data);
				form.AddField ("Data", endResult);
				
				Debug.Log ("Setting data from ID="+User.ID+", Field="+FieldName+", Data length="+Data.Length);
				// The request key includes the full base64 payload as well as the field and user
				// ID.
				PHPHandler.Singleton.Request (form, PHPHandler.Action.EN_PutUserDataBlock, SetUserDataBlock, FieldName+User.ID+endResult);
			}
		}
		/// <summary>
		/// Only logs the reply; failures are not retried here.
		/// </summary>
		private void SetUserDataBlock (WWW www)
		{
			Debug.Log ("Set user data block complete="+www.data);
		}
		#endregion Saving
		#endregion Procurement From Database
		#region Validation
		/// <summary>
		/// Marks the block as server-validated without a request and arms one save.
		/// </summary>
		void ForceValidateServerData ()
		{
			Debug.Log ("No loadable data found on server, assuming game has not yet been saved.  Server data now validated.");
			Status = EStatus.LoadedFromServer;
			AllowSettingsToBeSaved = true;
		}

		/// <summary>
		/// Runs Group.CleanUnlinkedItems only once something has loaded, and only when the group
		/// reports it has not yet done so; it logs the item count before and after.
		/// </summary>
		internal void AllContainersArePresent ()
		{			
			if (Status == EStatus.Invalid)	return;
			if (Group == null)	return;
			if (!Group.CleanUnlinkedItemsPerformed)
			{
				int startIndex = Group.SerializedItems.List.Count;
				Group.CleanUnlinkedItems ();
				
				Debug.LogWarning ("Cleared items, num items="+Group.SerializedItems.List.Count+", was "+startIndex+" for user "+User.Name);
			}
		}

		/// <summary>
		/// The group the bytes are decoded into and serialized from; ValidateSettings does nothing
		/// while it is null.
		/// </summary>
		public AutoSerializableGroup Group;
		
		/// <summary>
		/// Called every frame from Update for each block that qualifies. It skips other users
		/// without a valid account but always runs for the local user. The switch is a small state
		/// machine that loads, requests and saves.
		/// </summary>
		internal void ValidateSettings ()
		{
			if (User != null && !User.IsValidAccount && UserManager.LocalUser != User)	return;

			if (Group == null)	return;

			if (AllowSettingsToBeSaved)
				Debug.Log ("Validating AllowSettingsToBeSaved="+AllowSettingsToBeSaved+" IsSavable="+IsSavable+", field="+FieldName+", status="+Status);
			#region Update Loop StateMachine
			switch (Status)
			{
				// For the local user the status becomes LoadedLocally even when PlayerPrefs holds
				// nothing: a missing key returns "", and the Length > 1 test skips decoding. A
				// block with no user disables saving, and any other user is asked for a throttled
				// data update.
				case EStatus.Invalid:
					// If it's LocalUser, then we should be able to get the local playerprefs
					if (IsSavable)
					{	
						Status = EStatus.LoadedLocally;
						
						string local = PlayerPrefs.GetString ("LocalUserData"+FieldName);
						Debug.Log (this+" Got LocalUserData"+FieldName+"="+local);
						if (local.Length > 1 && Group.Deserialize (System.Convert.FromBase64String (local)))
						{
							Status = EStatus.LoadedLocally;
							Debug.Log ("User data deserialized from player prefs");
							NotifyOfUpdatedData ();
						}
					}

					else if (User == null)
						AllowSettingsToBeSaved = false;
					
					else
						User.RequestDataUpdate ();
					
					break;
							
				// Both loaded states share the save step below; only LoadedLocally also keeps
				// asking for server data.
				case EStatus.LoadedLocally:
				case EStatus.LoadedFromServer:
					
					// If it's loaded locally but not from server, and access to server becomes validated, then flip over
					if (Status == EStatus.LoadedLocally)
					{
						// A block still in LoadedLocally keeps calling User.RequestDataUpdate,
						// which throttles itself to once per four seconds. ProcessGetUserDataBlock
						// is what moves the status to LoadedFromServer.
						if (IsValidatedFromServer && User.ID > 0)
							ForceValidateServerData();
						
						else
							User.RequestDataUpdate ();
					}
					
					// If we're local, then we should serialize if AllowSettingsToBeSaved is true
					if (AllowSettingsToBeSaved)
					{
						// Cleared before saving, so one arming produces at most one save.
						AllowSettingsToBeSaved = false;
						
						if (IsSavable)
						{
							byte[] newData = Data;
							Debug.Log ("AllowSettingsToBeSaved="+AllowSettingsToBeSaved+" IsSavable="+IsSavable+", field="+FieldName);
							// The block is re-serialized when the group reports changes, or when
							// stored data has one byte or fewer, such as an empty server reply.
							// Otherwise the same array is reassigned, which the Data setter
							// ignores, so nothing is written.
							if (Group != null && (Group.IsSerializationNeeded () || (Data != null && Data.Length <= 1)))
								newData = Group.Serialize ();
							
							Data = newData;
						}
					}
					
					break;
			}
			#endregion Update Loop StateMachine
		}
		#endregion Validation
	}
	#endregion Serialized Data IO
	#region Users
	/// <summary>
	/// A user that the local client knows about. It holds the ID, a display name and picture, three
	/// data blocks with their groups, and pending score submissions.
	/// </summary>
	public class User
	{
		private int _ID;
		internal string FacebookName;
		internal string FacebookPicURL;
		
		internal int score;
		internal Texture2D _FacebookPic;

		internal AutoSerializableGroup SettingsGroup;
		/// <summary>
		/// Three per-difficulty containers inside the settings group, named "Dif0" to "Dif2"; they
		/// are indexed by the game manager's current difficulty.
		/// </summary>
		private AutoSerializableContainer <AutoSerializableGroup> [] _DifficultyLevelDependantSettings;
		private AutoSerializableGroup _CurrentDifficultyLevelDependantSettings;
		internal SerializedDataBlock SettingsData;

		internal AutoSerializableGroup AchievementsGroup;
		private AutoSerializableContainer <AutoSerializableGroup> [] _DifficultyLevelDependantAchievements;
		private AutoSerializableGroup _CurrentDifficultyLevelDependantAchievements;
		internal SerializedDataBlock AchievementsData;
		
		private AutoSerializableGroup _PlayerPreferencesGroup;
		internal SerializedDataBlock PlayerPreferencesData;
		
		#region PolledProcesses
		
		internal PolledProcessList <User> ManagementProcesses;

		float LastManagementScoresSubmitRealtime;

		/// <summary>
		/// Pending scores as "id;score," pairs; SubmitScoresCallback clears it after a successful
		/// short reply.
		/// </summary>
		string ManagementScoresNeedingSubmit = string.Empty;

		#endregion PolledProcesses
		#region SerializedDataBlocks
		
		/// <summary>
		/// Filled by SerializedDataBlock.User; RequestDataUpdate, AllowSettingsToBeSaved and
		/// UserManager.Update walk it.
		/// </summary>
		internal List <SerializedDataBlock> SerializedDataBlocks = new List<SerializedDataBlock> ();

		#endregion SerializedDataBlocks
		#region Constructors
		internal User ()
		{
			// Each block is made before its group, because each group is built from its block. The
			// constructor reads Singleton.DatabasePrefix, so a manager must exist. The arrays are
			// fixed at three, so CurrentDifficultyIndex must be 0, 1 or 2.
			ManagementProcesses = new PolledProcessList <User> (this);

			#region Serialized Blocks
			SettingsData = new SerializedDataBlock (Singleton.DatabasePrefix + "_core", this);
			// The core settings load for every user, so friends' settings come down as well as the
			// local user's.
			SettingsData.AutoLoadForAllUsers = true;
			SettingsGroup = new AutoSerializableGroup (SettingsData, this);
			_DifficultyLevelDependantSettings = new AutoSerializableContainer<AutoSerializableGroup>[3];

			AchievementsData = new SerializedDataBlock (Singleton.DatabasePrefix + "_achievements", this);
			AchievementsGroup = new AutoSerializableGroup (AchievementsData, this);
			_DifficultyLevelDependantAchievements = new AutoSerializableContainer<AutoSerializableGroup>[3];

			for (int i = 0; i < 3; i++)
			{
				_DifficultyLevelDependantSettings[i] = SettingsGroup.Container <AutoSerializableGroup> ("Dif"+i);
				_DifficultyLevelDependantAchievements[i] = AchievementsGroup.Container <AutoSerializableGroup> ("Dif"+i);
			}
			
			PlayerPreferencesData = new SerializedDataBlock (Singleton.DatabasePrefix + "_prefs", this);
			PlayerPreferencesData.ClientAlterable = true;
			// The block loads and saves only with a group; made here like the other two.
			_PlayerPreferencesGroup = new AutoSerializableGroup (PlayerPreferencesData, this);
			#endregion Serialized Blocks
		}
		#endregion Constructors
		
		#region ToString
		public override string ToString()
		{
			return "<User Name: "+Name+", ID="+ID+">";
		}
		#endregion ToString


		#region Properties
		/// <summary>
		/// On a real change: a local user whose ID matches DebuggerUserID turns on debugging. A
		/// local user's ID also sets PHPHandler.HashSalt to the ID followed by SessionKey, so 42
		/// with key "abc" gives "42abc". SessionKey must therefore be set before the ID changes.
		/// Every change then requests a data update.
		/// </summary>
		internal int ID
		{
			get { return _ID; }
			set
			{
				if (_ID != value)
				{
					_ID = value;
					if (_ID == Singleton.DebuggerUserID && IsLocalUser)
					{
						Debug.Log ("User "+this+" activated debugging");
						Global.DebuggingActive = true;
					}
					
					if (IsLocalUser)
						PHPHandler.Singleton.HashSalt = ID+SessionKey.ToString ();
					
					RequestDataUpdate ();
				}
			}
		}

		internal Texture2D FacebookPic
		{
			get { return _FacebookPic; }
			// Destroys the previous texture before taking the new one, and marks the new one to
			// survive scene loads.
			set
			{
				if (_FacebookPic != value)
				{
					if (_FacebookPic)
						Destroy (_FacebookPic);
					_FacebookPic = value;
					DontDestroyOnLoad (_FacebookPic);
				}
			}
		}
		#endregion Properties
		internal string Name
		{
			// Falls back to "Unnamed User" for a null or empty name; a literal "N/A" name is
			// returned as is.
			get
			{
				if (FacebookName != null && FacebookName.Length > 0)
					return FacebookName;
				else
					return "Unnamed User";
			}
		}

		/// <summary>
		/// Uses the manager's blank 50x50 photo until a picture has been loaded.
		/// </summary>
		internal Texture2D SmallPic {get {if (FacebookPic) return FacebookPic; return Singleton.BlankUserPhoto50x50;}}
		
		internal bool IsSocialNetworkActive
		{
			// Needs both a server-validated settings block and the static ConnectedToFacebook
			// flag, which PutLocalUserID sets.
			get
			{
				if (SettingsData.IsValidatedFromServer && ConnectedToFacebook) return true;
				return false;
			}
		}
		
		internal bool IsAnnouncementAllowed
		{
			get
			{
				// Adds a second condition: the achievements block must also have loaded from the
				// server.
				if (!IsSocialNetworkActive) return false;
				
				if (SettingsData.Status != SerializedDataBlock.EStatus.LoadedFromServer || AchievementsData.Status != SerializedDataBlock.EStatus.LoadedFromServer)
					return false;
					
				return true;
			}
		}
		#region Difficulty Dependant Procurement
		
		#region Support
		/// <summary>
		/// Intended use: 
		/// Iterates through all users and gets the one of the same level and difficulty and sends it back as the appropriate source container path.  The data can then be overwritten to make all users' values the same.
		/// </summary>
		internal void GatherUserDifficultyDependantSettings <T> (AutoSerializableContainer <T> source, out AutoSerializableContainer <T> [] mirrorsOfSource) where T : AutoSerializableItem, new ()
		{
			// Builds one entry per user, in Users order. Each entry is the container at the
			// source's UniquePath inside that user's current-difficulty settings group.
			mirrorsOfSource = new AutoSerializableContainer <T>[UserManager.Singleton.Users.Length];
			
			for (int i = 0; i < mirrorsOfSource.Length; i++)
			{
				mirrorsOfSource[i] = UserManager.Singleton.Users[i].CurrentDifficultyLevelDependantSettings.Container <T> (source.UniquePath);
			}
		}
		#endregion Support

		/// <summary>
		/// Settings bundles for all difficulty levels.
		/// </summary>
		internal AutoSerializableContainer <AutoSerializableGroup> [] AllDifficultyLevelDependantSettings
		{
			get {return _DifficultyLevelDependantSettings;}
		}
		internal AutoSerializableGroup CurrentDifficultyLevelDependantSettings
		{
			get
			{
				// Reads CurrentDifficultyIndex on every call, so the result follows difficulty
				// changes; the private field only mirrors the last result.
				_CurrentDifficultyLevelDependantSettings = _DifficultyLevelDependantSettings [GameManager.Singleton.CurrentDifficultyIndex].ValueReadOnly;
				return _DifficultyLevelDependantSettings [GameManager.Singleton.CurrentDifficultyIndex].ValueReadOnly;
			}
		}
		internal AutoSerializableGroup DifficultyLevelDependantAchievements
		{
			get
			{
				_CurrentDifficultyLevelDependantAchievements = _DifficultyLevelDependantAchievements [GameManager.Singleton.CurrentDifficultyIndex].ValueReadOnly;
				return _DifficultyLevelDependantAchievements [GameManager.Singleton.CurrentDifficultyIndex].ValueReadOnly;
			}
		}
		#endregion Difficulty Dependant Procurement
		#region Player Preferences
		internal AutoSerializableGroup PlayerPreferencesGroup
		{
			get
			{
				// The constructor already makes this group, so this branch only runs if the field
				// was later set to null.
				if (_PlayerPreferencesGroup == null)
				{
					_PlayerPreferencesGroup = new AutoSerializableGroup (PlayerPreferencesData, this);
				}
				return _PlayerPreferencesGroup;
			}
		}
		#endregion Player Preferences
		#region Score Submit
		
		internal void AddScoreToSubmit (string name, int score)
		{
			// Looking the name up also registers it, so a name unknown now succeeds after the next
			// lookup reply. Until then the score is dropped with an error.
			int nameEnumerated = GetEnumeratedString (name);
			if (nameEnumerated < 0)
			{
				Debug.LogError ("AddScoreToSubmit received name="+name+" and it has not been added to enumerated strings.");
				return;
			}
			
			// With ID 7 and score 150 this appends "7;150,".
			ManagementScoresNeedingSubmit += nameEnumerated+";"+score+",";
		}
		private void SubmitScores (string scoresList, string databaseName)
		{
			// scoresList must be non-empty. "7;150,8;20," becomes "7;150,8;20" here.
			if (scoresList [scoresList.Length-1] == ',')
				scoresList = scoresList.Remove (scoresList.Length-1);
			
			WWWForm f = new WWWForm();
			Debug.Log ("SubmitScores for userID="+ID+", scoresList="+scoresList);
			f.AddField("userID", System.Convert.ToString(ID));
			f.AddField("scores", System.Convert.ToString (scoresList));
			// The form always carries "scores" as databaseName; the argument's value is replaced
			// before use.
			databaseName = "scores";
			f.AddField("databaseName", System.Convert.ToString (databaseName));
			
			Singleton.kDirector.PHP.Request(f, Action.EN_SubmitScores, SubmitScoresCallback);
		}
		private void SubmitScoresCallback (WWW www)
		{
			Debug.Log ("EN_SubmitScores "+www.data);
			// Pending scores are cleared only when there is no error and the reply is at most one
			// character long.
			if (www.error == null && www.data.Length <= 1)
				ManagementScoresNeedingSubmit = string.Empty;
		}
		#endregion Score Submit
		
		internal bool IsLocalUser
		{
			get { return Singleton._LocalUser == this; }
		}
		internal bool DoesExist
		{
			// ID -1 marks a user the server reported as missing; ID 0 still counts as existing.
			get
			{
				if (ID == -1)	return false;
				return true;
			}
		}
		
		/// <summary>
		/// Starts at zero, so any call within four real seconds of startup is skipped: at 1.5 s,
		/// |1.5 - 0| is below 4.
		/// </summary>
		float _RealtimeSinceLastUpdateRequest;

		/// <summary>
		/// This function should be periodically called by external code to facilitate updates.
		/// </summary>
		internal void RequestDataUpdate ()
		{	
			// Throttled to once per four real seconds. Until a name is known it only fetches user
			// info, and only for a positive ID, so blocks wait for that. After that, it reloads
			// auto-load blocks for everyone and every block for the local user.
			if (!DoesExist)	return;
			
			if (Mathf.Abs (Time.realtimeSinceStartup - _RealtimeSinceLastUpdateRequest) < 4)	return;
			
			_RealtimeSinceLastUpdateRequest = Time.realtimeSinceStartup;
			
			if (FacebookName == null)
			{
				if (ID > 0)
					Singleton.GetUserInfo (this);
				return;
			}
			
			Debug.Log ("RequestDataUpdate for user "+ID);
			
			foreach (SerializedDataBlock d in SerializedDataBlocks)
			{
				if (d.AutoLoadForAllUsers || UserManager.LocalUser == this)
					d.AssureValidatedFromServer ();
			}
		}
		internal bool IsValidAccount
		{
			get
			{
				// A name of any value counts, including "N/A".
				if (DoesExist && FacebookName != null)	return true;
				
				return false;
			}
		}

		#region Operations

		internal void ProcessOperations (string tableToUse, bool forceDiscard)
		{
			// The reply is comma-separated entries of "packed;operationID". Each entry is
			// unpacked, named, passed to the processors registered for its GameID (their
			// exceptions are swallowed), and processed unless it is ready to discard. IDs to
			// discard are collected and sent back in a second request.
			WWWForm f = new WWWForm();
			f.AddField("Table", tableToUse);
			f.AddField("UserIDTarget", ID);
			
			Singleton.kDirector.PHP.Request(f, Action.EN_ServerGetAllOperationsForUserID, delegate (WWW www) {
				Debug.Log ("EN_ServerGetAllOperationsForUserID="+www.data+" for table "+tableToUse);
				
				// Split the returned data into comma delimited strings, which are complete operations
				string [] operationString = www.data.Split (',');
				
				string processedOperationID = string.Empty;
				foreach (string op in operationString)
				{
					if (op == null || op.Length == 0) continue;
										
					try
					{
						string [] values = op.Split (';');
						if (values.Length < 2) continue;
						// The ID is parsed before unpacking, so with forceDiscard even an entry
						// that fails to unpack is removed from the server.
						int operationID = Global.ParseInt (values[1]);
						
						Operation operation = null;
						try
						{
							operation = (Operation)Global.UnpackFromStringStorageDynamicClass (values[0]);
						
							operation.UserName = Name;
							
							Debug.Log ("Deserialization complete, processing operation of ID "+operationID+" with GameID="+operation.GameID);
							
							try
							{
								EnumeratedStringProcessObject (operation.GameID, operation);
							}
							catch
							{
							}
							
							if (!operation.IsReadyToDiscard)
							{
								operation.Process ();
							}
						}
						catch (Exception e)
						{
							Debug.Log ("Processing failed with exception "+e);
						}
						// Either the caller forces discard, or the operation reports it is
						// finished; each ID is appended as "12;".
						if (forceDiscard || (operation != null && operation.IsReadyToDiscard))
						{
							processedOperationID += operationID+";";
						}
					}
					catch (Exception e)
					{
						Debug.Log ("Processing failed with exception "+e);
					}
				}

				// A single ID such as "5;" is two characters long, so any collected ID passes. The
				// pruning request reuses the same action with UserIDTarget -2 and the ItemIDs
				// list.
				if (processedOperationID.Length > 1)
				{
					WWWForm uf = new WWWForm();
					uf.AddField("Table", tableToUse);
					uf.AddField("UserIDTarget", -2);
					uf.AddField("ItemIDs", processedOperationID);
					
					Singleton.kDirector.PHP.Request(uf, Action.EN_ServerGetAllOperationsForUserID, delegate (WWW www2) {
						Debug.Log ("EN_ServerGetAllOperationsForUserID (pruning processed IDs)="+www2.data);
					});
				}
			});
		}
		
		internal void AllowSettingsToBeSaved ()
		{
			// Arms every block of this user; each one saves on its next ValidateSettings.
			foreach (SerializedDataBlock b in SerializedDataBlocks)
			{
				b.AllowSettingsToBeSaved = true;
			}
		}
		#endregion Operations
		#region Facebook Feed
		internal delegate void OnPublishToUserStream (bool published);
		/// <summary>
		/// Static so PublishComplete, on the manager, can restore the fullscreen state that
		/// publishing turned off.
		/// </summary>
		internal static bool FullscreenBeforePublish;
		
		internal void PublishToFacebookUserStream (string title, string description, Reference reference, OnPublishToUserStream completeDelegate)
		{
			// An image reference supplies its resolved library path; anything else falls back to a
			// default image name.
			if (reference != null && reference is ReferenceImage)
				PublishToFacebookUserStream (title, description, ((ReferenceImage)reference).ResolvedWWWFacebookLibPath, completeDelegate);
			else
				PublishToFacebookUserStream (title, description, "DefaultAnnounceImage.png", completeDelegate);
		}

		internal void PublishToFacebookUserStream (string title, string description, string imageLibraryPath, OnPublishToUserStream completeDelegate)
		{
			// Placeholders are replaced before escaping, so the substituted values are escaped
			// too.
			title = EscapeForJavaScriptString (ReplaceStrings (title));
			description = EscapeForJavaScriptString (ReplaceStrings (description));
			imageLibraryPath = EscapeForJavaScriptString (imageLibraryPath);
			
			FullscreenBeforePublish = Screen.fullScreen;
			Screen.fullScreen = false;
			
			string attachmentAndLinks = 
			
			"\t\t\tattachment = {\t\t\t\t'name': '_ItemTitle_',\t\t\t\t'href': '_FacebookAppURL_',\t\t\t\t'caption': '_ItemDescription_',\t\t\t\t'media': [{\t\t\t\t\t'type': 'image',\t\t\t\t\t'src': baseApplicationURL + '/Library/_ImageName_',\t\t\t\t\t'href': '_FacebookAppURL_'\t\t\t\t}]\t\t\t};\t\t\taction_links = [{ 'text': '_ApplicationTitle_', 'href': '_FacebookAppURL_'}];";
			
			// The template's own placeholders are filled before the item values are inserted, so
			// text inside a title cannot be expanded again as a placeholder.
			attachmentAndLinks = ReplaceStrings (attachmentAndLinks);
			
			attachmentAndLinks = attachmentAndLinks.Replace ("_ItemTitle_", title);
			attachmentAndLinks = attachmentAndLinks.Replace ("_ItemDescription_", description);
			attachmentAndLinks = attachmentAndLinks.Replace ("_ImageName_", imageLibraryPath);
			
			Application.ExternalCall ("FromUnityEvaluateForFacebookStreamPublishAttachmentAndLinks", attachmentAndLinks);
			
			// Closes any earlier publish dialog so only one is open at a time.
			if (_PublishDialog)
				_PublishDialog.ForceComplete ();
			
			_PublishDialog = Get<UIPopupWindow> ((GameObject)Instantiate (BaseGameManager.Singleton.BaseGUIResources.DefaultPopupWindow.gameObject));
			_PublishDialog.BaseType = UIPopupWindow.EBaseType.Custom;
			_PublishDialog.name = "Publish";
			_PublishDialog.BodyText.Text = "Please publish or skip the above dialog to continue.  Note, on some browsers, you may have to close the window with the small close button on upper right.";
			_PublishDialog.TitleText.Text = "Publish";
		}

		/// <summary>
		/// Encodes text for use inside a single or double quoted JavaScript string literal.
		/// </summary>
		private static string EscapeForJavaScriptString (string value)
		{
			if (value == null)	return string.Empty;
			System.Text.StringBuilder sb = new System.Text.StringBuilder (value.Length);
			foreach (char c in value)
			{
				if (char.IsLetterOrDigit (c) || c == ' ' || c == '.' || c == ',' || c == '-' || c == '_' || c == '!' || c == '?' || c == ':')
					sb.Append (c);
				else
					sb.Append ("\\u").Append (((int)c).ToString ("x4"));
			}
			return sb.ToString ();
		}
		#endregion Facebook Feed
	}
	#endregion Users
	
	#region GUI
	internal static void RequestAnnounce (string title, string body, ReferenceImage texture, string titleForAnnounce, string bodyForAnnounce)
	{
		// The body text is shown under the image inside the custom drawing delegate. Accepting
		// publishes for the local user through the reference overload.
		UIPopupWindow window = UIPopupWindow.NewPopupWindow (UIPopupWindow.EBaseType.YesOrNo);
		Debug.Log ("Launched window");
		window.name = "AttemptAnnounce";
		body += "\nDo you want announce this to your friends on Facebook to remind them how cool you are?";
		window.BodyText.Text = body;
		window.TitleText.Text = title;
		
		window.DelegateOnGUIForBody = delegate (UIPopupWindow uWindow)
		{
			GUILayout.BeginVertical ();
			
			if (texture != null && texture.ImageRef)
			{
				Global.GUILayoutCenterHorizontal (delegate {
					// The height is UIScaler.Y of the fraction, and the width uses UIScaler.X of
					// it scaled by the aspect ratio, so a 200x100 image is drawn twice as wide as
					// its height value.
					GUILayout.Label (Global.FixForGUI (texture.ImageRef), GUILayout.Width (UIScaler.X (kScaleWidthOfAnnounceTexture)*((float)texture.ImageRef.width / (float)texture.ImageRef.height)), GUILayout.Height (UIScaler.Y (kScaleWidthOfAnnounceTexture)));});
			}
			
			GUILayout.Label (body);
			
			GUILayout.EndVertical ();
		};
		
		window.OnCompleteDelegate = delegate (UIPopupWindow uWindow)
		{
			if (uWindow.UserAccepted)
			{
				Debug.Log ("Announcing the cool thingie.");
				LocalUser.PublishToFacebookUserStream (titleForAnnounce, bodyForAnnounce, texture, delegate (bool published) {
					Debug.Log ("published");
				});
			}
		};
	}
	#region ReplaceStrings
	internal static string ReplaceStrings (string stringToModify)
	{
		// LocalUser must be non-null, because _PlayerName_ reads its Name even when the text has
		// no such placeholder.
		stringToModify = stringToModify.Replace ("_FacebookAppURL_", kFacebookAppURL);
		stringToModify = stringToModify.Replace ("_ApplicationTitle_", ApplicationTitle);
		stringToModify = stringToModify.Replace ("_PlayerName_", LocalUser.Name);
		return stringToModify;
	}
	#endregion ReplaceStrings
	#endregion GUI
	#region Variables
	
	const string ApplicationTitle = "Shylo: Dragon Tamer";
	const string kFacebookAppURL = "http://apps.game.example/dragon_app/";
	const float kScaleWidthOfAnnounceTexture = 0.3f;

	/// <summary>
	/// Shared between User.PublishToFacebookUserStream, which opens it, and PublishComplete, which
	/// closes it.
	/// </summary>
	static UIPopupWindow _PublishDialog;

	/// <summary>
	/// Most requests go through this director's PHP handler; data blocks use PHPHandler.Singleton
	/// instead.
	/// </summary>
	public Director kDirector;
	
	public Texture2D Profile_Background;
	public Texture2D Box_Small;
	public Texture2D Box_Large;
	public Texture2D Column_Background;
	public Texture2D BlankUserPhoto50x50;
	public Texture2D IconFacebook;
	public Texture2D IconLocalFile;

	/// <summary>
	/// Used as the session key in the editor, and in builds that are not web players.
	/// </summary>
	public string DebugSessionKey;
	#region Back-end Management
	/// <summary>
	/// In the editor this becomes the local user's ID, and any local user with this ID turns on
	/// debugging.
	/// </summary>
	public int DebuggerUserID;
	/// <summary>
	/// Set by PutLocalUserID; UpdateDatabase does nothing while it is null.
	/// </summary>
	internal static string SessionKey;
	private string UserInfoDebugText;
	#endregion Back-end Management

	/// <summary>
	/// Tested as a boolean in AssureDatabaseUpdate to pace UpdateDatabase calls.
	/// </summary>
	private PolledBoolean CheckForUserID = new PolledBoolean(120);
	// Incremented until we feel we have enough info about our persons for DB
	private int iUsers, iFriends, iGlobalRank, iLocalRank;

	/// <summary>
	/// Do not set, use LocalUser
	/// </summary>
	internal User _LocalUser;
	
	/// <summary>
	/// The local user is added first in Awake, so it is at index 0; AddUser grows the array one
	/// slot at a time, and ReleaseUser compacts it.
	/// </summary>
	internal User [] Users;
	
	/// <summary>
	/// Rebuilt every frame in Update as "name,name,"; it, like the array below, only mirrors state
	/// for inspection.
	/// </summary>
	private string UsersString;

	private EnumeratedString [] _EnumeratedStringsForDebugger;

	static PHPHandler.Callback gp;

	internal static bool ConnectedToFacebook = false;
	#endregion Variables
	
	#region Operations and Data Requests
	
	class GetNumOperationsHolder
	{
		/// <summary>
		/// One queued count request: TypeID stays -1 until its name resolves, and Callback fires
		/// once before the holder is removed.
		/// </summary>
		internal float LastRequestTime;
		internal string TypeIDName;
		
		internal int TypeID;
		internal string DatabaseName;
		internal int Num;
		
		internal UserManager.GetNumOperationsDelegate Callback;
		/// <summary>
		/// Reading this has a side effect: after at least five real seconds it stamps the time and
		/// returns true, so a second read in the same frame returns false. LastRequestTime starts
		/// at zero, so the first true comes five seconds after startup.
		/// </summary>
		internal bool PopRequestNeeded
		{
			get 
			{
				if (Mathf.Abs (Time.realtimeSinceStartup-LastRequestTime) < 5)
					return false;
				
				LastRequestTime = Time.realtimeSinceStartup;
				
				return true;
			}
		}
	}
	internal delegate void GetNumOperationsDelegate (int num, int numForLocalUser);
	
	static List <GetNumOperationsHolder> GetNumOperationsWaiting = new List <GetNumOperationsHolder>();
	
	internal static void GetNumOperations (string typeID, string database, UserManager.GetNumOperationsDelegate d)
	{
		// Only queues the request; Update resolves the ID, sends batched requests per table and
		// delivers the counts.
		GetNumOperationsHolder newHolder = new GetNumOperationsHolder();
		newHolder.TypeIDName = typeID;
		newHolder.TypeID = -1;
		newHolder.Num = -1;
		newHolder.Callback = d;
		newHolder.DatabaseName = database;
		GetNumOperationsWaiting.Add (newHolder);
	}

	internal delegate void GetOperationsIDsDelegate (int [] IDs);
	internal static void GetOperationIDs (string typeIDName, string tableToCheck, int limit, GetOperationsIDsDelegate d)
	{
		WWWForm f = new WWWForm();
		
		int typeID = 0;
		// An unresolved name yields -1, which is nonzero and so is still sent as TypeID; a null
		// name leaves TypeID off the form.
		if (typeIDName != null)
			typeID = EnsureEnumeratedString (typeIDName);
			
		if (typeID != 0)
			f.AddField("TypeID", System.Convert.ToString(typeID));
		f.AddField("Limit", System.Convert.ToString (limit));
		f.AddField("Table", System.Convert.ToString (tableToCheck));
		
		// A reply of "3;9;" gives [3, 9]; empty pieces and IDs of zero or less are dropped, and
		// int.Parse throws on other text.
		Singleton.kDirector.PHP.Request(f, Action.EN_GetOperationIDs, delegate (WWW www) {
			List <int> IDs = new List <int>();
			
			string [] operationIDs = www.data.Split (';');
			foreach (string IDStr in operationIDs)
			{
				if (IDStr != null && IDStr.Length > 0)
				{
					int ID = int.Parse (IDStr);
					if (ID > 0)
						IDs.Add (ID);
				}
			}
			d (IDs.ToArray ());
		});
	}
	
	internal delegate void GetOperationsByIDDelegate <T> (T operation) where T : Operation;
	internal static void GetOperationByID <T> (string tableToCheck, int operationID, GetOperationsByIDDelegate <T> d) where T : Operation
	{
		WWWForm f = new WWWForm();
		
		f.AddField("TypeID", System.Convert.ToString(operationID));
		f.AddField("Table", System.Convert.ToString(tableToCheck));
		
		// The operation ID travels in the TypeID field. The reply is
		// "packed;userName;createTime;serverTime", and the last value also updates Net.ServerTime.
		Singleton.kDirector.PHP.Request(f, Action.EN_GetOperationByID, delegate (WWW www) {
			Debug.Log ("EN_GetOperationByID="+www.data+" for operation "+operationID);
			
			string [] values = www.data.Split (';');
			
			try
			{
				object get = Global.UnpackFromStringStorageDynamicClass (values[0]);
				// For a wrong type the callback is not called at all; only a parse exception calls
				// it with null before rethrowing.
				if (get is T)
				{
					T operation = (T) get;
					operation.UserName = values[1];
					Debug.Log ("Set name to "+operation.UserName);
					operation.CreateTime = DateTime.Parse (values[2]);
					operation.GameIDName = GetEnumeratedString (operation.GameID);
					
					operation.OperationID = operationID;

					Net.ServerTime = DateTime.Parse (values[3]);

					d (operation);
				}
				else
					Debug.Log ("GetOperationByID<T> returned an object of the wrong class.  Check and maus sure you're using the correct table");
			}
			catch (Exception ex)
			{
				d (null);
				throw ex;				
			}
		});
	}
	
	internal static void TakeActionOnOperation (string table, string actionName, int operationID, object modifiedAction, bool invalidatingAction)
	{
		WWWForm f = new WWWForm();

		f.AddField("TypeID", System.Convert.ToString(operationID));
		
		// An unresolved action name is still sent, as -1, after the error is logged.
		int actionValue = GetEnumeratedString (actionName);
		if (actionValue < 0)
			Debug.LogError ("Action "+actionName+" has not yet been assigned an enumerated ID");
		f.AddField("Action", actionValue.ToString ());
		
		f.AddField("Table", System.Convert.ToString(table));
		
		// The flag is sent as 1 or 0.
		f.AddField ("OperationInvalidatingAction", Convert.ToInt32 (invalidatingAction));
		// Packed once and used both for the form and for the local ProcessAction call.
		string data = null;
		if (modifiedAction != null)
		{
			data = Global.PackForStringStorage (modifiedAction);
			f.AddField("Data", data);
		}
		
		// The change is applied locally before the request is sent, without waiting for the
		// server; LocalUser must exist here.
		if (modifiedAction != null && modifiedAction is Operation)
		{
			((Operation)modifiedAction).ProcessAction (actionValue, LocalUser.ID, data);
		}
		
		Singleton.kDirector.PHP.Request(f, Action.EN_TakeActionOnOperation, delegate (WWW www) {
			Debug.Log ("EN_TakeActionOnOperation="+www.data+" for operation "+operationID);
		});
	}
	
	internal delegate void GetRanksAndStandingsDelegate (int gameID, int rank, int standing);
	
	internal static void GetRanksAndStandings (int [] gameIDs, string tableToCheck, GetRanksAndStandingsDelegate d)
	{
		// A semicolon delimited list of all the requested game IDs
		string operationsList = string.Empty;
		// IDs 4 and 9 give "4;9;"; with no IDs, or a null table, nothing is sent.
		foreach (int opID in gameIDs)
			operationsList += opID+";";
		
		if (tableToCheck != null && operationsList.Length > 0)
		{
			WWWForm f = new WWWForm();
			
			Debug.Log ("GetRanksAndStandings for userID="+LocalUser.ID+", operationsList="+operationsList);
			
			f.AddField("userID", System.Convert.ToString(LocalUser.ID));
			f.AddField("gameIDs", System.Convert.ToString(operationsList));

			f.AddField("tableName", System.Convert.ToString(tableToCheck));
			
			Singleton.kDirector.PHP.Request(f, Action.EN_GetScoreRanksAndStandings, delegate (WWW www) {
				Debug.Log ("EN_GetScoreRanksAndStandings="+www.data);
				// The reply is "gameID;rank;standing" groups joined by commas; only pieces with
				// exactly three parts reach the callback.
				string [] opRes = www.data.Split (',');
				foreach (string op in opRes)
				{
					string [] values = op.Split (';');
					
					if (values.Length == 3 && values[0] != null && values[1] != null)
					{
						int gameIDFound = Global.ParseInt (values[0]);
						int rank = Global.ParseInt (values[1]);
						int standing = Global.ParseInt (values[2]);
						d (gameIDFound, rank, standing);
					}
				}
			});
		}
	}

	internal static void EstimateStanding (int gameID, string tableToCheck, int value, GetRanksAndStandingsDelegate d)
	{
		if (tableToCheck != null)
		{
			WWWForm f = new WWWForm();
			
			// Sends the local user, the game and a candidate value; the reply is only logged.
			f.AddField("userID", System.Convert.ToString(LocalUser.ID));
			f.AddField("gameID", gameID);
			f.AddField("value", value);
			
			f.AddField("tableName", System.Convert.ToString(tableToCheck));

			Singleton.kDirector.PHP.Request(f, Action.EN_EstimateScoreStanding, delegate (WWW www) {
				Debug.Log ("EN_EstimateScoreStanding with value of "+value+"="+www.data);
			});
		}
	}

	internal static void ProcessSubmittedScores (string [] games, bool reverseSort)
	{
		WWWForm f = new WWWForm();
		string gamesList = string.Empty;
		foreach (string game in games)
			gamesList += GetEnumeratedString (game) + ";";
		Debug.Log ("ProcessSubmittedScores ="+gamesList);

		f.AddField("databaseName", System.Convert.ToString("scores"));
		f.AddField("gamesList", gamesList);
		
		// reverseSort is sent only when true; when false the field is left off the form.
		if (reverseSort)
			f.AddField ("reverseSort", 1);
		
		Singleton.kDirector.PHP.Request(f, Action.EN_ProcessSubmittedScores, delegate (WWW www) {
			Debug.Log ("EN_ProcessSubmittedScores="+www.data);
		});
	}
	
	#endregion Operations and Data Requests
	#region Process Responses
	public void GetFriends (WWW www)
	{
		Debug.Log ("GetFriends="+www.data);
		
		// The first piece is skipped, and entries 1 to 5 are used, so at most five friends:
		// "x;11;12" loads users 11 and 12.
		string [] strings = www.data.Split (';');
		
		for (int i = 1; i < strings.Length; i++)
		{
			int cID = int.Parse (strings[i]);
			
			// Creating a user already sets its ID, which may start a throttled request of its own;
			// this call asks for the user's info directly.
			User getUser = AssureUser (cID);
			
			GetUserInfo (getUser);
			
			if (i == 5)	// Only want 5 friends
				break;
		}
	}

	private void GetUserInfo (User user)
	{
		Debug.Log ("Requesting User info for ID "+user.ID);
		WWWForm form = new WWWForm ();
		form.AddField ("UserIDTarget", System.Convert.ToString (user.ID));

		kDirector.PHP.Request(form, Action.EN_GetUser, delegate (WWW www)
		{
			// An "N/A" reply sets the user's ID to -1, which stops its data requests and its
			// validation in Update.
			if (Global.IsEqual (www.data, "N/A"))
			{
				user.ID = -1;
				return;
			}
			
			PutUserInfo (www);
		}, user.ID.ToString ());
	}
	
	
	public void PutUserInfo (WWW www)
	{
		Debug.Log ("EN_GetUser="+www.data);
		
		string [] strings = www.data.Split (';');
		
		// Fields used are [0] the ID, [2] the name and [3] the picture URL. An ID of zero or less
		// applies the reply to the local user.
		int id = Global.ParseInt (strings[0]);
		
		Log.Add ("Received User Data."+id);

		User useUser;
		
		if (id > 0)
		{
			useUser = AssureUser (id);
			useUser.ID = id;
		}
		else
		{
			useUser = LocalUser;
		}
		
		useUser.FacebookName = strings[2];
		
		Debug.Log ("Received user info for ID="+id+", Name="+useUser.Name+", Total users="+Users.Length);
		// The picture is requested only for a real name and a URL longer than one character;
		// PutUserPic matches it back by that URL.
		if (useUser.FacebookName != "N/A")
		{
			useUser.FacebookPicURL = strings[3];
			
			if (useUser.FacebookPicURL.Length > 1)
			{
				Log.Add ("Requesting User Image: "+useUser.ID);
				kDirector.PHP.RequestTexture (useUser.FacebookPicURL, PutUserPic);
			}
		}
	}
	/// <summary>
	/// Receiver for the Facebook ID request; only logs the returned data.
	///</summary>
	private void ProcessGetFacebookID (WWW www)
	{
		Debug.Log ("ProcessGetFacebookID "+www.data);
	}
	
	/// <summary>
	/// This isn't used yet, because it's not clear what files would need to be downloaded for a user
	/// </summary>
	public void PutUserInitializeData (WWW www)
	{
		Log.Add ("Received User Initialize Data.");
		Debug.Log ("Received blob of "+www.bytes.Length+" length.");
	}
	
	private User GetUserByURL (string url)
	{
		// Returns the first user with that exact URL, or null.
		foreach (User user in Users)
		{
			if (user.FacebookPicURL == url)	return user;
		}
		return null;
	}
	
	
	public void PutUserPic (WWW www)
	{
		Debug.Log ("PutUserPic www.url="+www.url);
		
		User foundUser = GetUserByURL (www.url);
		// The request URL must equal the stored FacebookPicURL exactly, and textures 16 pixels
		// wide or narrower are ignored.
		if (foundUser != null && www.texture && www.texture.width > 16)
		{
			foundUser.FacebookPic = www.texture;
		
			Log.Add ("Received User Image: "+foundUser.FacebookPicURL);
		}
	}

	public void PutStats (WWW www)
	{
		// Needs four integer fields; int.Parse throws on non-numeric text, and fewer fields index
		// out of range.
		if (www.data.Length > 0)
		{
			string [] strings = www.data.Split (';');
			iUsers = int.Parse (strings[0]);
			iFriends = int.Parse (strings[1]);
			iGlobalRank = int.Parse (strings[2]);
			iLocalRank = int.Parse (strings[3]);
			Log.Add ("Received Game Stats.");
		}
	}

	public void PublishComplete (int didUserPublish)
	{
		// Restores the fullscreen state saved before publishing, then closes the waiting dialog.
		Screen.fullScreen = User.FullscreenBeforePublish;
		
		if (_PublishDialog)
			_PublishDialog.ForceComplete ();
	}
	
	public void GetInitialUserData ()
	{
		Log.Add ("Requesting UserID.");
		// The editor uses the debug key directly. Other builds ask the page, and builds that are
		// not web players also apply the debug key at once.
		if (Application.isEditor)
		{
			PutLocalUserID (DebugSessionKey);
		}
		else
		{
			Application.ExternalCall ("GetUserID");
			if (!Global.IsWebPlayer)	PutLocalUserID (DebugSessionKey);
		}
	}
	

	/// <summary>
	/// Manual callback, after authenticating with facebook, this function is called with the session key
	/// and user ID, if appropriate
	/// </summary>
	/// <param name="text">
	/// A <see cref="System.String"/>
	/// </param>
	public void PutLocalUserID (string text)
	{
		// Outside the editor it expects "sessionKey;userID", such as "k;42". SessionKey is set
		// before the ID so the ID setter's HashSalt includes it. Text with fewer parts is ignored,
		// but the connected flag is still set.
		Debug.Log ("PutUserID received");
		if (!Application.isEditor)
		{
			string [] subStrings = text.Split (';');
			if (subStrings.Length >= 2)
			{
				SessionKey = subStrings[0];
				LocalUser.ID = Global.ParseInt (subStrings[1]);
			}
		}
		else
		{
			SessionKey = text;
			LocalUser.ID = DebuggerUserID;
			
			Debug.Log ("Set session key");
		}

		ConnectedToFacebook = true;
	}
	
	/// <summary>
	/// Sends all enumerated strings that have no ID yet to the server, so their IDs,
	/// which are used to access databases, can be loaded
	/// </summary>
	internal void EnumeratedStringsLookup ()
	{
		// Sends every unresolved name as "a;b;"; resolved names are not resent.
		WWWForm form = new WWWForm ();
		string allEntries = string.Empty;
		foreach (EnumeratedString str in EnumeratedStrings)
		{
			if (str.ID == -1)
				allEntries += str.EntryName + ";";
		}
		Debug.Log ("EnumeratedStringsLookup for entries="+allEntries);
		
		form.AddField ("entries", System.Convert.ToString (allEntries));
		
		kDirector.PHP.Request(form, Action.EN_EnumeratedStringLookup, DictionaryLookupCallback);
	}

	void DictionaryLookupCallback (WWW www)
	{
		Debug.Log ("EN_EnumeratedStringLookup="+www.data);
		// The reply pairs names and IDs, as "name;id;name;id"; names not in the list are ignored.
		string [] parts = www.data.Split (';');
		for (int i = 0; i < parts.Length; i+=2)
		{
			string entry = parts[i];
			EnumeratedString str = EnumeratedStrings.Find ( delegate (EnumeratedString findStr) { return Global.IsEqual (findStr.EntryName, entry); } );
			if (str != null)
				str.ID = Convert.ToInt32 (parts[i+1]);
		}
	}

	#endregion Process Responses
	#region Database Updating

	private void UpdateDatabase ()
	{
		// Sends an empty form once a session key exists; the callback then refreshes the local
		// user's info and requests the friends list.
		if (SessionKey == null)	return;
		
		Debug.Log ("UpdateDatabase called for user "+LocalUser.ID);
		WWWForm form = new WWWForm ();
		
		kDirector.PHP.Request(form, Action.EN_UpdateDatabase, UpdateDatabaseCallback);
	}

	public void UpdateDatabaseCallback (WWW www)
	{
		if (LocalUser.ID > 0)
		{
			GetUserInfo (LocalUser);
		}
		
		WWWForm form = new WWWForm ();
		
		kDirector.PHP.Request(form, Action.EN_GetFriends, GetFriends);
		
		Debug.Log ("Database Updated "+www.data);
	}

	void AssureDatabaseUpdate ()
	{
		// Waits until the local user has an ID; CheckForUserID paces the calls from Update and
		// from AssureUser.
		if (LocalUser.ID == 0)	return;

		if (CheckForUserID)
			UpdateDatabase ();
	}

	#endregion Database Updating
	#region Assures
	User AssureUser (int id)
	{
		// Linear search by ID. A new user builds its three blocks, and setting its ID starts a
		// throttled data request before it is appended.
		foreach (User user in Users)
		{
			if (user.ID == id)	return user;
		}

		User newUser = new User ();
		newUser.ID = id;
		AddUser (newUser);

		AssureDatabaseUpdate ();
		return newUser;
	}
	#endregion Assures
	#region Users

	void AddUser (User user)
	{
		// Grows the array by one on each add, copying all earlier entries.
		Array.Resize <User> (ref Users, Users.Length+1);
		Users [Users.Length-1] = user;
	}

	/// <summary>
	/// They should be considered nonpersistant, so you should check ID > 0
	/// or DoesExist or whatnot before using it in critical situations.
	/// </summary>
	internal User GetUser (int id)
	{
		// Creates a user for any unknown ID, so this never returns null.
		return AssureUser (id);
	}
	
	/// <summary>
	/// Removes the user from the list of users, unless it is the local user.
	/// </summary>
	/// <param name="user">
	/// A <see cref="User"/>
	/// </param>
	internal void ReleaseUser (User user)
	{
		// The local user is never removed; other users are nulled in place and the array is
		// compacted.
		if (user == _LocalUser)	return;
		
		int iNull = Array.IndexOf (Users, user);
		
		if (iNull >= 0)
		{
			Users[iNull] = null;
			Global.RemoveNull (ref Users);
		}
	}
	#endregion Users
	#region Messages

	static PolledBoolean CheckMessagesTime = new PolledBoolean (10);

	#region Public Check
	internal static void CheckLocalUserMessages ()
	{
		if (LocalUser == null)	return;
		
		// Needs a positive local ID, every name resolved, and the ten-unit PolledBoolean to fire;
		// messages are processed without forced discard.
		if (LocalUser.ID > 0 && EnumeratedStringsReady && CheckMessagesTime)
		{
			LocalUser.ProcessOperations ("op_messages", false);
		}
	}
	#endregion Public Check
	
	#endregion Messages
	#region Unity Methods

	void Update ()
	{
		_EnumeratedStringsForDebugger = EnumeratedStrings.ToArray ();
		UsersString = string.Empty;
		foreach (User user in Users)
		{
			UsersString += user.Name;
			UsersString += ",";
		}

		#region Num Operations
		// First pass: holders whose names have just resolved take their ID but are not sent until
		// the next frame.
		string typeIDsList = string.Empty;
		string databaseToCheck = null;
		foreach (GetNumOperationsHolder holder in GetNumOperationsWaiting)
		{
			if (holder.TypeID < 0)
			{
				int typeID = GetEnumeratedString (holder.TypeIDName);
				if (typeID >= 0)
					holder.TypeID = typeID;
			}
			else
			{
				// Only one table is requested at a time
				if (databaseToCheck != null && !Global.IsEqual (holder.DatabaseName, databaseToCheck))
					continue;

				// Only the first table chosen this frame is batched; holders for other tables skip
				// the timer check and wait, so their timers are not consumed.
				if (holder.PopRequestNeeded)
				{
					databaseToCheck = holder.DatabaseName;
					typeIDsList += holder.TypeID + ";";
				}
			}
		}

		if (databaseToCheck != null && typeIDsList.Length > 0)
		{
			WWWForm f = new WWWForm ();
			Debug.Log ("GetNumOperations for userID="+LocalUser.ID+", operationsList="+typeIDsList);
			f.AddField ("TypeID", System.Convert.ToString (typeIDsList));
			f.AddField ("Table", System.Convert.ToString (databaseToCheck));

			Singleton.kDirector.PHP.Request (f, Action.EN_GetNumOperations, delegate (WWW www) {
				Debug.Log ("EN_GetNumOperations="+www.data);
				string [] opRes = www.data.Split (',');
				foreach (string op in opRes)
				{
					string [] values = op.Split (';');
					if (values.Length == 3 && values[0] != null && values[1] != null && values[2] != null)
					{
						int typeIDFound = int.Parse (values[0]);
						int num = int.Parse (values[1]);
						int numForLocalUser = int.Parse (values[2]);

						// A copy is iterated so holders can be removed during the loop; every
						// holder with a matching ID and table is called and removed.
						foreach (GetNumOperationsHolder waiting in GetNumOperationsWaiting.ToArray ())
						{
							if (waiting.TypeID == typeIDFound && waiting.DatabaseName == databaseToCheck)
							{
								waiting.Callback (num, numForLocalUser);
								GetNumOperationsWaiting.Remove (waiting);
							}
						}
					}
				}
			});
		}
		#endregion Num Operations

		if (Users.Length == 0)
			_LocalUser.SettingsData.ValidateSettings ();

		AssureDatabaseUpdate ();
		Net.Update ();

		// Users marked missing are skipped; auto-load blocks validate for every user, and all
		// blocks validate for the local user.
		foreach (User user in Users)
		{
			if (!user.DoesExist)	continue;

			foreach (SerializedDataBlock block in user.SerializedDataBlocks)
			{
				if (block.AutoLoadForAllUsers || LocalUser == user)
					block.ValidateSettings ();
			}
		}

		// Every ten real seconds, any names still without IDs are sent again.
		if (Time.realtimeSinceStartup - LastEnumeratedStringsUpdateRealtime > 10)
		{
			LastEnumeratedStringsUpdateRealtime = Time.realtimeSinceStartup;
			if (!EnumeratedStringsReady)
				EnumeratedStringsLookup ();
		}
	}

	void Start ()
	{
		Global.DebuggingActive = UseTestDirectories;
		// Registering these names here puts them into the first lookup.
		GetEnumeratedString ("ActionAttemptToBeat");
		GetEnumeratedString ("UnknownType");
	}

	void Awake ()
	{
		#region Sizes
		// The local user is made here, before Start and Update, and is kept at index 0 of Users.
		_LocalUser = new User ();
		Users = new User [0];
		AddUser (_LocalUser);
		#endregion Sizes
	}
	#endregion Unity Methods
	#region OnGUI

	internal static void OnGUIButtonBarUserManagerIcon ()
	{
		// Draws the Facebook icon over an empty button whose tooltip is drawn by
		// OnGUIForTooltipButtonBarUserManagerIcon; clicking evaluates script through the page.
		if (GUILayout.Button (new GUIContent ("", Global.AddTooltip (Singleton.gameObject, Singleton.name, Singleton.OnGUIForTooltipButtonBarUserManagerIcon))))
		{
			Application.ExternalCall ("FromUnityEvaluateForPublish", "alert('Unity says BAM!');");
		}
		
		GUI.Label (Global.Shrink (GUILayoutUtility.GetLastRect(), 4), Singleton.IconFacebook);
	}

	internal void OnGUIForTooltipButtonBarUserManagerIcon ()
	{
		if (LocalUser != null)
		{
			if (LocalUser.Name != null && LocalUser.Name.Length > 0)	GUILayout.Label (LocalUser.Name);
			
			// Describes the core settings block's load state; the debug lines below appear only in
			// test mode.
			switch (LocalUser.SettingsData.Status)
			{
			case SerializedDataBlock.EStatus.Invalid:
				GUILayout.Label ("User data is not yet loaded.");
				break;
			case SerializedDataBlock.EStatus.LoadedLocally:
				GUILayout.Label ("User data is loaded from a local source.  While your game will be saved, it will not be saved on the remote server, which allows your games to be loaded form any machine.  Also, your progress will not be saved.");
				break;
			case UserManager.SerializedDataBlock.EStatus.LoadedFromServer:
				GUILayout.Label ("Your data has been loaded from the server.");
				break;
			}
			
			if (Users.Length > 1)
			{
				GUILayout.Label ("Dragon Taming Friends:");
				foreach (User user in Users)
				{
					GUILayout.Label (user.Name);
				}
			}
			
			if (UseTestDirectories)
			{
				GUILayout.Label ("Debugging Information");
				GUILayout.Label ("Serialized Data Size: "+LocalUser.SettingsData.Size);
				GUILayout.Label ("FacebookSessionKey="+SessionKey);
				GUILayout.Label ("UserID="+LocalUser.ID);
				
				GUILayout.Label ("Application.absoluteURL="+Application.absoluteURL);
				GUILayout.Label ("PHPHandlerURL="+PHPHandler.Singleton.sBaseUrl);
				GUILayout.Label ("Application.isEditor="+Application.isEditor);
				
				if (UserInfoDebugText != null)
					GUILayout.Label ("UserInfoDebugText="+UserInfoDebugText);
			}

			if (Global.DebuggingActive)
				GUILayout.Label ("Debugging active ");
				
			GUILayout.Label ("Ping: "+Ping);
		}
		else
		{
			GUILayout.Label ("No local user");
		}
	}
	#endregion OnGUI
}
