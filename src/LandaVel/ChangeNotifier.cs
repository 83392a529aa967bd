/*
 * Raises PropertyChanged events whose argument object can carry any payload; a reserved marker
 * string signals a major change, and IsArgumentContainsProperty lets listeners test a payload for
 * such a marker. DependantMonitor is created on first use and registers a delegate that passes
 * each change argument to Changed. This way a notifier re-raises, as its own events, the changes
 * of whatever that monitor watches.
 */
using System;
using System.ComponentModel;
using UnityEngine;

namespace LandaVel {
public class ChangeNotifier : INotifyPropertyChanged
{	
	public static string PropertyMajorChange = "_MajorChange_";
	/// <summary>
	/// True only when the argument is a string containing the property.
	/// </summary>
	public static bool IsArgumentContainsProperty(object argumentObj, string property)
	{	if (argumentObj is string && (argumentObj as string).Contains(property))
			return true;
		return false;
	}
	
	public event PropertyChangedEventHandler PropertyChanged;

	protected void Changed()
	{	Changed(null);
	}
	protected virtual void Changed(object obj)
	{	if (PropertyChanged != null)
			PropertyChanged(this, new ChangeNotifierPropertyEventArgs(obj));
	}

	public void ForceMajorChange()
	{	Debug.Log("Forcing major change");
		Changed(PropertyMajorChange);
	}
	
	public class ChangeNotifierPropertyEventArgs : PropertyChangedEventArgs
	{	public object EventArgumentObject;
		/// <summary>
		/// The base property name is always "Generic"; listeners have to read EventArgumentObject
		/// to learn what changed.
		/// </summary>
		public ChangeNotifierPropertyEventArgs(object obj) : base("Generic")
		{	EventArgumentObject = obj;
		}
	}
	
	PropertyChangedMonitor _DependantMonitor;
	protected PropertyChangedMonitor DependantMonitor
	{	get
		{	if (_DependantMonitor == null)
			{	_DependantMonitor = new PropertyChangedMonitor();
				DependantMonitor.ChangeDelegates.Add((o)=>
				{	this.Changed(o);
				});
			}
			return _DependantMonitor;
		}
	}
}

[System.Serializable]
public class Mapping : ChangeNotifier
{

}
}
