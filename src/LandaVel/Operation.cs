using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Collections.Generic;

namespace LandaVel
{
//this static class is the gateway to operations on the network.
//all xml serializable classes inheriting from operation will be submitted to the server
//whenever they are submitted, any user who is on the same game will process them.
//This is intended for processing challenges, actions, events, etc

//If you want to implement your own operation, create an xml serializable class that inherits from Operation and overrides
//the virtual members

internal class Net {

	//op_messages -- used for server-to-client and server-to-group message passing
	//op_challenges -- used for point-to-point challenges (if player A challenges player B)

	internal const string	TableChallenges = "op_challenges";
	internal const string	TableMatchResults = "op_game_results";
	internal const string	TableMessages = "op_messages";
	
	internal const string	TableScores = "scores";

	/// <summary>
	/// These strings are the form field and table names sent to the server; changing one changes
	/// what the server receives.
	/// </summary>
	internal const string	FieldNameLocalUserID = "LocalUserID";
	internal const string	FieldNameLocalUserFacebookID = "LocalUserFacebookID";

	internal const string	FieldNameUserIDTarget = "UserIDTarget";
	
	internal const string	FieldNameTypeID = "TypeID";
	internal const string	FieldNameColumnName = "ColumnName";
	internal const string	FieldNameData = "Data";
	internal const string	FieldNameTable = "Table";
	
	internal const string	FieldNameOperationInvalidatingAction = "OperationInvalidatingAction";
	internal const string	FieldNameSessionKey = "SessionKey";

	internal const string FieldNameLimit = "Limit";

internal const string FieldNameAction = "Action";


	internal const string FieldNameItemIDs = "ItemIDs";
	internal	 const string FieldNameItemID = "ItemID";

	internal const string ActionNameAttemptToBeat = "ActionAttemptToBeat";
	internal const	string StringUnknownType = "UnknownType";

	//server time gets set occasionally by the server and then is calculated to the current time based on the local computer's time
	private static DateTime _ServerTime;

	private static DateTime _LocalTimeOfSetServerTime;

	internal static DateTime ServerTime {
		get {
			// Last server time plus local time elapsed since it was set. If set to 12:00:00 at
			// local 09:00:00, it reads 12:00:30 at local 09:00:30. Before any set, both fields are
			// default, so it returns local time.
			return _ServerTime.Add(DateTime.Now.Subtract(_LocalTimeOfSetServerTime));
		}

		//setting the server time also remembers the local time it was set at
		set {
   			_ServerTime = value;      
    		_LocalTimeOfSetServerTime = DateTime.Now;
		}
	}


	//a list of all operations we have submitted to the database
	private static List <Operation> Operations = new List <Operation>();


	//Submitting an operation will send it to the database at some point.
	//It is sent in the Update loop below.  This is to limit hitting the server multiple times per
	//frame, or when there are multiple updates in one frame (like when scene is changing, but we shouldn't submit until into the new scene
	internal static void Submit (Operation operation) {
		// Submitting the same instance again is ignored, so its status is not reset once it has
		// moved on.
		if (!Operations.Contains(operation)) {
			operation.Status = Operation.EStatus.WaitingForSubmit;
			Operations.Add (operation);		
		}

	}

	//submit any operations that need submitting to the database
	internal static void Update() {
		// Submit must not be called from inside this loop, since adding to Operations while
		// enumerating it throws.
		foreach (Operation o in Operations) {
			o.Update();
		}
	}
}


[XmlRoot("SubmittedOperation")]
[Serializable]
//An operation is sent as a full, serialized object to the database.
//It is tied to a user making an attempt on their global name as well as the game ID.
//
//When the object is serialized, all other users of the game will download the operation and process it before
//any further updates of the game continues.  A derivative of this class will not be sent to the server if the game ID
//does not exist.
public class Operation {

	/// <summary>
	/// Only public members are written by XmlSerializer, so GameIDName, UserName, CreateTime and
	/// OperationID are not part of the XML.
	/// </summary>
	[XmlAttribute("id")]
	public int UserID;		//user who is attempting, stored as id in xml
	
	[XmlAttribute("gid")]
	public int GameID;
	 

	 
	 //The name used to look up the game ID
	 internal string GameIDName = Net.StringUnknownType;

	//the name of the host user.
	internal string	UserName;

	internal DateTime CreateTime;

	//A unique identifier for the operation.  Support classes use this to distingish multiple operations of the same type.
	internal int OperationID = 0;

	//derived classes should override this to return the appropriate table to use
	virtual protected string TableToSubmitTo {
		get {
			// The base has no table; derived operations return theirs.
			return null;
		}
	}


	/// <summary>
	/// Update acts only on WaitingForSubmit; the later states are set elsewhere.
	/// </summary>
	public enum EStatus {WaitingForSubmit, SubmittedToDatabase, SubmissionConfirmed, OperationComplete}
	//The current state of the operation
	public EStatus Status;

	internal bool IsReadyToDiscard {
		get {
			// True only once the operation has been marked complete.
			return (Status == EStatus.OperationComplete);
		}
	}

	//This should implement if it is ready to be submitted

	virtual protected bool IsReadyToSubmit {
		get {
			
			
			//if there is no game ID yet, look it up from the game name
			if (GameID <= 0) {
				// A GameID of zero or less means unresolved. It is looked up by name on every
				// poll, so the operation stays WaitingForSubmit until the name resolves to a
				// positive ID.
				GameID = UserManager.GetEnumeratedString(GameIDName);
			
			}

			if (GameID <= 0)
				return false;
	
			return true;
		}
	}

		internal void Update()  {
		
			switch (Status) {
				case EStatus.WaitingForSubmit :
				{
					if (IsReadyToSubmit)	{
						// Status moves on before sending, so a later Update cannot submit the same
						// operation twice.
						Status = EStatus.SubmittedToDatabase;
						SubmitToDatabase();

					}
				}
				break;
			}
		}
		

		
		virtual protected void SubmitToDatabase() {

			Debug.Log ("Submitting to table "+TableToSubmitTo);
			// GameID is looked up by name only if still unresolved, so one set directly is kept.
			if (GameID <= 0)
				GameID = UserManager.GetEnumeratedString(GameIDName);
			
			// Zero means no sender was set; the local user is taken as the sender.
			if (UserID == 0)
				UserID = UserManager.LocalUser.ID;
			
			WWWForm form = new WWWForm();
			form.AddField(Net.FieldNameTypeID,Convert.ToString(GameID));	
			// Packed after GameID and UserID are filled in, so the sent data carries both.
			string stringValue = Global.PackForStringStorageDynamicClass(this);
			form.AddField(Net.FieldNameData,stringValue);	
			form.AddField(Net.FieldNameTable,Convert.ToString(TableToSubmitTo));	
			form.AddField(Net.FieldNameItemID,OperationID);
			
			UserManager.Singleton.kDirector.PHP.Request(form: form, action: PHPHandler.Action.EN_SubmitOperation, callback: 
				(WWW www) => {
					Debug.Log("Operation submitted to table "+TableToSubmitTo+", returned "+www.data);
				},
			cacheString: stringValue+TableToSubmitTo+GameID);

		//automatically process it if its our event
			if (UserManager.LocalUser.ID == UserID) {

				// The sender applies its own operation right away instead of waiting for it to
				// come back from the server.
				Debug.Log ("Processing operation on local machine");
				UserManager.EnumeratedStringProcessObject(GameID,this);
	}
		}



		//When another user receives this data from the server, and it matches the game, the class 
		//will process it and call this method in the process.
		//This needs to be implemented if this class should do anything when received.
		internal virtual void	ProcessAction(int actionIDFromEnumeratedString, int actionSourceUserID, string modifiedActionData) {
			// The base only logs an error; operations that act on received data must override
			// this.
			Debug.LogError("This must be overriden");
		}

		/// <summary>
		/// Does nothing in the base; ServerMessage overrides it.
		/// </summary>
		internal virtual void Process() {
		}
		
}
}
