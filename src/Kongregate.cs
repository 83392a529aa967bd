/*
 * Bridges the game to the hosting web page: Start asks the page script to initialise its API with
 * OnKongregateAPILoaded as the reply, which fills the static user id, name and token; the static
 * getters then report connection, guest state and items.
 */
using System;
using UnityEngine;
using LandaVel;

public class Kongregate : MonoBehaviour
{
		internal static Singleton<Kongregate> _Singleton = new Singleton<Kongregate>("Kongregate");
	private static bool isKongregate = false;

	public static int userId = 0;
	private static bool _isGuest = false;
	private static string _username = string.Empty;
	private static string _items = string.Empty;
	private static string gameAuthToken;

	public static bool isConnected { 
		get {
			if (!Singleton) 
				return false;
			// Connected only after the loaded callback has stored a nonzero user id.
			return (userId != 0);		
		}
	}

	public static bool isGuest {
		get {
			return string.IsNullOrEmpty(_username);
		}
	}

	public static string username {
		get {
			if (isGuest) {
				return "Guest";
			}
			return _username;
		}
	}

	public static string[] items {
		get {
			if (string.IsNullOrEmpty(_items)) { 
				// An empty item string yields an empty array rather than one empty entry.
				return new string[0]; 
			} else { 
				return _items.Split(','); 
			}
		}
	}

	public static void ShowSignIn()
	{
	}
	
	public static void SubmitStat(string statistic, int value)
	{
		Application.ExternalCall("kongregate.stats.submit", statistic, value);
	}

	public static void PurchaseItem(string item)
	{
	}
	
	internal static Kongregate Singleton {
			get {
				return (Kongregate)_Singleton;
			}
		}

	void Awake()
	{
	}
	
	void Start()
	{
		DontDestroyOnLoad(gameObject);
		Application.ExternalEval("if(typeof(kongregateUnitySupport) != 'undefined'){ kongregateUnitySupport.initAPI('Kongregate', 'OnKongregateAPILoaded');}");
		Debug.Log("Initialized Kongregate");
	}
	
	void OnKongregateAPILoaded(string userInfoString)
	{
		isKongregate = true;
		Debug.Log("ON KONG");
		// Fields come as id|name|token in that order; int.Parse throws if the first is not a
		// number.
		var parameters = userInfoString.Split("|".ToCharArray());
		userId = int.Parse(parameters[0]);
		_username = parameters[1];
		gameAuthToken = parameters[2];
	}

}
