/*
 * Reads command-line switches at Start into static flags. "-auto_manage" sets AutoManage and
 * "-batchmode" sets Headless. Both flags are shared across instances.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using LandaVel;

[AddComponentMenu("Custom Scripts/Management")]
public class Management : AdvancedMonoBehavior
{
	internal const bool IsManagementActive = false;
	internal static bool AutoManage = false;
	internal static bool Headless = false;
	internal void AddGame( string gameID, bool reverseSort ) {
	}
	
	internal List<OnNewUserProcess> DelegatesOnNewUserProcess = new List<OnNewUserProcess>();
	internal delegate void OnNewUserProcess( UserManager.User user );
	
	void Start() {
		// Flags are only ever set to true here. An absent switch leaves any earlier value.
		foreach ( string arg in System.Environment.GetCommandLineArgs() ) {
			if ( Global.IsEqual( arg, "-auto_manage" ) ) { Management.AutoManage = true; }
			if ( Global.IsEqual( arg, "-batchmode" ) ) { Management.Headless = true; }
		}
	}
	
}
