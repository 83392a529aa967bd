using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

//A polled process is a list of processes that get polled over several frames on which they can return true or false for success.
//When successful, the process is discarded.  When not successful, we try again next frame.
//Processes are polled in the order that they were added.  
internal class PolledProcessList <T> {

	//The object this list of processes is associated with
	internal T		ThingToProcess;
	/// <summary>
	/// Frame number of the last run, so polling happens at most once per frame.
	/// </summary>
	private	int		LastFrameProcessed;


	internal delegate bool Process(T objectToProcess);
	private List <Process>	Delegates = new List<Process>();		//The actual processes

	//Create a process with a specific object to which the process belongs
	internal PolledProcessList(T thingToProcess) {
		ThingToProcess = thingToProcess;
	}

	//Add a process to be processed without checking if it has already been added
	internal void					Add (Process d) {
		Delegates.Add (d);
	}

	//Add a process to be processed, checking if it has already been added
	internal void					AddIfAbsent (Process d) {
		if (!Delegates.Contains(d))
			Add (d);
	}

	//Process the delegates.  Runs only once per Game loop
	void ProcessDelegates() {
		// Stamped before running, so reading IsComplete again in the same frame returns the count
		// without rerunning anything.
		LastFrameProcessed = Time.frameCount;
		// Iterates a copy because finished processes are removed during the loop, and removing
		// from the list being enumerated would throw.
		foreach (Process d in Delegates.ToArray())
			if (d(ThingToProcess) == true)
				Delegates.Remove(d);
	}

	//if all processes were run successfully, say we are complete
	internal bool					IsComplete { 
		get {
			if (LastFrameProcessed != Time.frameCount)
				ProcessDelegates();

			return Delegates.Count == 0;
		}
	}
}
