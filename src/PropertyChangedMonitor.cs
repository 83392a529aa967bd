/*
 * Subscribes to any number of objects that raise `PropertyChanged` and funnels all their
 * notifications into a single change signal. Each received notification bumps a counter, raises
 * this object's own `PropertyChanged` with the name "Generic", resets the per-requester flags used
 * by `PopIsChanged`, and calls every registered `ChangeDelegate`. A delegate receives the payload
 * carried by `ChangeNotifier` event arguments, or null for any other argument type. The handler
 * added for each watched object is stored so exactly that handler can be detached later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LandaVel;
using Object=UnityEngine.Object;
using Debug=UnityEngine.Debug;

public class PropertyChangedMonitor : INotifyPropertyChanged
{
    /// <summary>
    /// Incremented once per notification received from any watched object.
    /// </summary>
    public int ChangeCount;

    


    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Remembers the handler attached to each watched object, so unwatching detaches the same
    /// delegate instance that was added.
    /// </summary>
    Dictionary<INotifyPropertyChanged, PropertyChangedEventHandler> _PropertyBindings = null;
    Dictionary<INotifyPropertyChanged, PropertyChangedEventHandler> PropertyBindings
    {
        get
        {
            if(_PropertyBindings == null)
                _PropertyBindings = new Dictionary<INotifyPropertyChanged, PropertyChangedEventHandler>();
            return _PropertyBindings;
        }
    }

    /// <summary>
    /// Objects that do not implement `INotifyPropertyChanged` are ignored, and watching an object
    /// twice attaches only one handler.
    /// </summary>
    public void Watch(object o)
    {
        var notify = o as INotifyPropertyChanged;
        if (notify != null)
            if (!PropertyBindings.ContainsKey(notify))
            {
                var eventHandler = new PropertyChangedEventHandler(Changed);
                PropertyBindings.Add(notify, eventHandler);
                notify.PropertyChanged += eventHandler;
            }
    }

    public void Unwatch(object o)
    {
        var notify = o as INotifyPropertyChanged;
        if (notify != null)
        {
            if (PropertyBindings.ContainsKey(notify))
            {
                Debug.Log("PropertyChangedMonitor unwatching " + notify);
                notify.PropertyChanged -= PropertyBindings[notify];
                PropertyBindings.Remove(notify);
            }
        }
    }

    /// <summary>
    /// Detaches every stored handler before clearing the map; the loop changes only the event
    /// subscriptions, not the dictionary it iterates.
    /// </summary>
    public void UnwatchAll()
    {
        foreach (INotifyPropertyChanged notify in PropertyBindings.Keys)
        {
            notify.PropertyChanged -= PropertyBindings[notify];
        }
        PropertyBindings.Clear();
    }

    List<ChangeDelegate> _ChangedDeleates = null;
    public List<ChangeDelegate> ChangeDelegates
    {
        get
        {
            if (_ChangedDeleates == null)
                _ChangedDeleates = new List<ChangeDelegate>();
            return _ChangedDeleates;
        }
    }

    void Changed(object sender, EventArgs e)
    {
        // Only `ChangeNotifier`'s argument type carries a payload; every other event reaches the
        // delegates with a null argument.
        if (e is ChangeNotifier.ChangeNotifierPropertyEventArgs)
        {
            Changed((e as ChangeNotifier.ChangeNotifierPropertyEventArgs).EventArgumentObject);
        }
        else
        {
            Changed(null);
        }
    }
    private void Changed(object arg)
    {
        ChangeCount++;
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs("Generic"));

        // Cleared before the delegates run, so any delegate that calls `PopIsChanged` during this
        // change gets true again.
        PoppedRequesters.Clear();

        foreach (var changeDelegate in ChangeDelegates)
        {
            if (changeDelegate != null)
                changeDelegate(arg);
        }
    }

    /// <summary>
    /// Requesters that have already consumed the current change.
    /// </summary>
    List<object> PoppedRequesters = new List<object>();
    /// <summary> Watch this to compartmentalize and respond efficiently to the change. </summary>
    /// <param name="requester">The object asking whether a change happened.</param>
    /// <returns>True on the first call of this method for a requester each time Changed is called.</returns>
    public bool PopIsChanged(object requester)
    {
        // A requester asking twice without an intervening change gets true and then false. Before
        // any change has happened, its first call still returns true.
        if (PoppedRequesters.Contains(requester))
            return false;
        PoppedRequesters.Add(requester);
        return true;
    }


    public delegate void ChangeDelegate(object changeArgument);
}
