using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Talks to the game server: each request posts its form, with the action added, to sBaseUrl and
/// hands the finished WWW to its callback.
/// </summary>
public class PHPHandler : MonoBehaviour
{
	public enum Action
	{
		EN_EnumeratedStringLookup, EN_EstimateScoreStanding, EN_GetFriends, EN_GetNumOperations, EN_GetOperationByID,
		EN_GetOperationIDs, EN_GetScoreRanksAndStandings, EN_GetUser, EN_GetUserDataBlock, EN_ProcessSubmittedScores,
		EN_PutUserDataBlock, EN_ServerGetAllOperationsForUserID, EN_SubmitOperation, EN_SubmitScores,
		EN_TakeActionOnOperation, EN_UpdateDatabase
	}

	public delegate void Callback(WWW www);

	public static PHPHandler Singleton;

	// The server's address; there is no built-in one, the scene sets it.
	public string sBaseUrl = "";
	// The local user's ID followed by the session key; UserManager sets it when the user is known.
	public string HashSalt;

	// The cache strings of the requests still waiting for their reply.
	List<string> RequestsInFlight = new List<string>();

	void Awake()
	{
		Singleton = this;
	}

	/// <summary>
	/// The action goes in the form field "action" by name, with the local user's ID and session key, which tell the
	/// server who asks. A request whose cacheString is still in flight is dropped, so identical requests are sent once.
	/// </summary>
	public void Request(WWWForm form, Action action, Callback callback, string cacheString = null)
	{
		if (cacheString != null)
		{
			if (RequestsInFlight.Contains(cacheString))
				return;
			RequestsInFlight.Add(cacheString);
		}
		form.AddField("action", action.ToString());
		form.AddField(LandaVel.Net.FieldNameLocalUserID, UserManager.LocalUser != null ? UserManager.LocalUser.ID : 0);
		form.AddField(LandaVel.Net.FieldNameSessionKey, UserManager.SessionKey);
		StartCoroutine(WaitForReply(new WWW(sBaseUrl, form), callback, cacheString));
	}

	public void RequestTexture(string url, Callback callback)
	{
		StartCoroutine(WaitForReply(new WWW(url), callback, null));
	}

	IEnumerator WaitForReply(WWW www, Callback callback, string cacheString)
	{
		yield return www;
		if (cacheString != null)
			RequestsInFlight.Remove(cacheString);
		if (www.error != null)
			Debug.LogWarning("Request to " + www.url + " failed: " + www.error);
		callback(www);
	}
}
