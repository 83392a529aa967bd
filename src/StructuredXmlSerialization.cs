/*
 * Keeps each item's value as XML text and rebuilds the object from that text on demand. Each
 * container registers with its owner group when constructed and stores its text in SerializeItem.
 * Reading BaseValue runs AssureValid, which deserializes the first time or when
 * DeserializationNeeded is set and falls back to a new T. Reading Value marks the container
 * invalid; PopInvalid then re-serializes and reports whether the stored text changed. Groups
 * nested inside groups are stored as their item list, marked by a specialty type.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using LandaVel;

[System.Serializable]
public abstract class AutoSerializableContainerBase
{
  
    /// <summary>
    /// The container is appended to both the Containers list and the _Containers array, which grows
    /// by one per construction, so both keep construction order. A null owner throws.
    /// </summary>
    protected AutoSerializableContainerBase(AutoSerializableGroup owner, string uniquePath)
    {
        UniquePath = uniquePath;
        OwnerGroup = owner;
        owner.Containers.Add(this);

        System.Array.Resize(ref owner._Containers, owner._Containers.Length + 1);
        owner._Containers[owner._Containers.Length - 1] = this;
    }

    /// <summary>
    /// Every replacement goes through this setter, so each value gets its Owner link and PostCreate
    /// call.
    /// </summary>
    protected AutoSerializableItem _NewValue
    {
        set
        {
            _Value = value;
            _Value.Owner = this;
            _Value.PostCreate();
        }
    }
    internal AutoSerializableItem BaseValue 
    { 
        get 
        {
            AssureValid();
            return _Value; 
        } 
    }
    
    protected AutoSerializableItem _Value = null;
    
    
    public string UniquePath;

   
    internal AutoSerializableGroup OwnerGroup;
     
    public AutoSerializableGroup.ItemKeyAndSerializtionList.Item SerializeItem;
    /// <summary>
    /// A second invalidation only logs; the flag stays set until PopInvalid clears it.
    /// </summary>
    internal void Invalidate()
    {
        if (Invalid == false)
        {
            Debug.Log("AutoSerializableItem " + UniquePath + " has been invalidated");
            Invalid = true;
        }
        else
        {
            Debug.Log("AutoSerializableItem " + UniquePath + " has been invalidated again");
        }
    }
    internal virtual void InstantiateNewItemForDebugging()
    {

    }
  
    internal abstract void AssureValid();

    bool Invalid = false;
  

    /// <summary>
    /// Clears the invalid flag and reports whether anything needs saving. A value that reports its
    /// own change through PopInvalid also marks the container invalid. The result is true when the
    /// stored XML changed, or when the container was invalid but has no SerializeItem or value to
    /// write to.
    /// </summary>
    internal bool PopInvalid()
    {
        bool popchange = false;
        if (_Value != null && _Value.PopInvalid())
        {
            popchange = true;
            Invalid = true;
        }
                
        
        if (Invalid)
        {
            Invalid = false;
            // Reading BaseValue here runs AssureValid, so pending deserialization happens before
            // re-serialization.
            if (SerializeItem != null && BaseValue != null)
            {
                Debug.Log("Serializing class of type " + BaseValue.GetType().Name + " key=" + UniquePath);
                string value;
                // An exact type match is required: subclasses of AutoSerializableGroup take the
                // ordinary branch. The specialty type set here tells AssureValid to read the text
                // back with the list serializer.
                if (BaseValue.GetType() == typeof(AutoSerializableGroup))
                {
                    value = ((AutoSerializableGroup)BaseValue).SerializeToString();
                    SerializeItem.SpecialtyType = AutoSerializableGroup.ItemKeyAndSerializtionList.Item.ESpecialtyType.AutoSerializableGroup;
                }
                else
                    value = BaseValue.SerializeToString();

                // Only differing text is written back; unchanged text returns popchange rather
                // than true.
                if (value.Equals(SerializeItem.XMLSerialization) == false)
                {
                    SerializeItem.XMLSerialization = value;
                    Debug.Log("SerializeItem.XMLSerialization set to string=" + SerializeItem.XMLSerialization);
                    return true;
                }
                else
                    Debug.Log("Value " + UniquePath + " invalid, but has not been changed.  Canceling update");
                return popchange;
            }
            return true;
        }

        return popchange;
    }
}

[System.Serializable]
public class AutoSerializableContainer<T> : AutoSerializableContainerBase
    where T : AutoSerializableItem, new()
{
    public AutoSerializableContainer(AutoSerializableGroup owner, string uniquePath)
        : base(owner, uniquePath)
    {

    }
   

    /// <summary>
    /// ValueReadOnly leaves the container valid. Value invalidates on every read, since the caller
    /// may change the returned object.
    /// </summary>
    internal T ValueReadOnly { get { return (T)(BaseValue); } }
    internal T Value { get { Invalidate(); return (T)(BaseValue); } }
    /// <summary>
    /// The replacement is marked invalid so the next PopInvalid writes it out.
    /// </summary>
    internal override void InstantiateNewItemForDebugging()
    {
        _NewValue = new T();
        Invalidate();
    }
    internal override void AssureValid()
    {
        try
        {
            if (SerializeItem != null)
            {
                // The flag is cleared before parsing, so a failing parse is not retried on every
                // access.
                if (SerializeItem.DeserializationNeeded || _Value == null)
                {
                    SerializeItem.DeserializationNeeded = false;
                    // Empty or missing text skips parsing and leads to a new T below.
                    if (SerializeItem.XMLSerialization != null && SerializeItem.XMLSerialization.Length > 0)
                    {

                        XmlSerializer xmlSerializer;
                        if (SerializeItem.SpecialtyType == AutoSerializableGroup.ItemKeyAndSerializtionList.Item.ESpecialtyType.AutoSerializableGroup)
                            xmlSerializer = new XmlSerializer(typeof(AutoSerializableGroup.ItemKeyAndSerializtionList)); // The Xml specialty of the parent item is overwriting what this would otherwise serialize as
                        else
                            xmlSerializer = new XmlSerializer(typeof(T));
                        StringReader stringReader = new StringReader(SerializeItem.XMLSerialization);
                        XmlReaderSettings readerSettings = new XmlReaderSettings();
                        // With no resolver set, no external resources are loaded while the XML is
                        // read.
                        readerSettings.XmlResolver = null;

                        object deserializee = xmlSerializer.Deserialize(XmlReader.Create(stringReader, readerSettings));
                        switch (SerializeItem.SpecialtyType)
                        {
                            case AutoSerializableGroup.ItemKeyAndSerializtionList.Item.ESpecialtyType.AutoSerializableGroup:
                                
                                Debug.Log("Deserialized AutoSerializableGroup");
                                AutoSerializableGroup.ItemKeyAndSerializtionList downcast =
                                    (AutoSerializableGroup.ItemKeyAndSerializtionList)deserializee;
                                if (downcast != null)
                                {
                                    // An existing group is updated in place with the new item
                                    // list, so references to it stay valid.
                                    if (_Value == null)
                                        _NewValue = new AutoSerializableGroup();
                                    ((AutoSerializableGroup)_Value).SerializedItems = downcast;
                                    ((AutoSerializableGroup)_Value).DeserializeComplete();
                                    Debug.Log("Deserialized list of " + ((AutoSerializableGroup)_Value).SerializedItems.List.Count + " items");
                                }
                                else
                                    Debug.LogError("Deserialized wrong type.");
                                break;

                            default:
                                // Other types replace the value wholesale, which sets a new Owner
                                // link and calls PostCreate.
                                _NewValue = (T)deserializee;
                                break;
                        }



                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // The stored text is discarded, so the same bad data is not parsed again, and a
            // default T is created below if there is no value.
            Debug.LogWarning("Deserialization error, data will be discarded.\n\n" + e);
            SerializeItem.XMLSerialization = null;
        }


        // After this method, _Value is never null.
        if (_Value == null)
           _NewValue = new T();

    }
}


[System.Serializable]
public abstract class AutoSerializableItem
{
    /// <summary>
    /// Set by the container whenever it installs a value.
    /// </summary>
    internal AutoSerializableContainerBase Owner = null;

    protected AutoSerializableItem() 
    {
    }


    /// <summary>
    /// Subclasses return true to report an internal change, which makes the container re-serialize.
    /// </summary>
    internal virtual bool PopInvalid() { return false; }
    
    internal virtual void PostCreate()
    {

    }

    internal virtual void ValidateForSerialization()
    {

    }

    /// <summary>
    /// ValidateForSerialization runs as a hook just before Global.SerializeToString writes the
    /// item.
    /// </summary>
    internal string SerializeToString() { ValidateForSerialization(); return Global.SerializeToString(this); }
}
