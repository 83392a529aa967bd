/*
 * Forwards named pulse events to every IPulse component found on a set of objects. The Trigger
 * builds its receiver list once, from an optional GameObjectGatherer pass plus the IPulse entries
 * in _PulseObjects, and reuses it until the PulseObjects getter clears the cache. The nested
 * container does the same for a referenced object list and rebuilds only when the list instance it
 * last saw changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LandaVel;

public class Trigger : AdvancedMonoBehavior {
	[Serializable]
	public class InternalHeavyweightPulseContainer {
		public string PulseName;
		public InternalHeavyweightGameObjectReference ToPulse = new InternalHeavyweightGameObjectReference();
		List<GameObject> LastGatheredList;
		List<IPulse> _PulseInterfacesOnObjects;
		List<IPulse> PulseInterfacesOnObjects {
			get {
				// This compares references, so items added to the same list object are not picked
				// up until a different list is assigned.
				if(LastGatheredList != ToPulse.Objects) {
					LastGatheredList = ToPulse.Objects;
					_PulseInterfacesOnObjects = new List<IPulse>();
					foreach(GameObject obj in ToPulse.Objects) {
						foreach(var mb in obj.GetComponents<MonoBehaviour>()) {
							if(mb is IPulse) {
								_PulseInterfacesOnObjects.Add(mb as IPulse);
							}
						}
					}
					
				}
				return _PulseInterfacesOnObjects;
			}
		}
		public void Pulse(params object[] objects) {
			foreach(IPulse pulseReciever in PulseInterfacesOnObjects) {
				pulseReciever.Pulse(PulseName, objects);
			}
		}

		public GameObject Owner { get { return ToPulse.Owner; } set { ToPulse.Owner = value; } }
		public void Clear() {
			ToPulse.Clear();
		}
		
	}
	[SerializeField]
	private List<Component> _PulseObjects;
	List<IPulse> _Pulses;
	public string DefaultEventName;
	public GameObjectGatherer.EGatherMethod GatherMethod = GameObjectGatherer.EGatherMethod.None;
	
	internal List<IPulse> Pulses {
		get {
			if(_Pulses == null) {
				_Pulses = new List<IPulse>();
				if(GatherMethod != GameObjectGatherer.EGatherMethod.None) {
					var gatherer = new GameObjectGatherer();
					gatherer.GatherMethod = GatherMethod;
					gatherer.SourceGameObject = gameObject;
					_Pulses = Global.GetInterfaces<IPulse>(gatherer.GatheredGameObjects.ToArray());
				}
				foreach(var component in _PulseObjects) {
					if(component is IPulse) {
						_Pulses.Add(component as IPulse);
					}
				}
			}
			return _Pulses;
		}
	}
	
	public List<Component> PulseObjects {
		get {
			// Reading this property drops the cached receivers, so any edits the caller makes to
			// the returned list are seen on the next pulse.
			_Pulses = null;
			return _PulseObjects;
		}
	}
	
	public void Pulse(string eventName, params object[] objects) {
		foreach(IPulse i in Pulses) {
			i.Pulse(eventName, objects);
		}
	}
	
	public void Pulse(string eventName) {
		Pulse(eventName, this);
	}
	
	public void Pulse() {
		Pulse(DefaultEventName);
	}
	
	public interface IPulse {
		void Pulse(string eventName, params object[] objects);
	}
}
