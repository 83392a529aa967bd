/*
 * Keeps a set of containers, each named by a unique path, together with a list of keyed XML
 * strings that persist them, and turns that list into compressed bytes and back. Containers are
 * matched to list entries by UniquePath: Container<T> finds or creates one and links it,
 * ResolveContainers relinks them all after a load, and UpdateSerializedItems adds entries for
 * unlinked containers before a save. Serialize first removes entries that share both ItemKey and
 * DependencyKey, then writes XML and compresses it with BZip. Deserialize decompresses and reads
 * the XML, then relinks the containers. A coroutine started by the constructor checks for a debug
 * reset once per frame for the object's lifetime.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class AutoSerializableGroup : AutoSerializableItem
{
    const LandaVel.Global.ECompressionMode CompressionMode = LandaVel.Global.ECompressionMode.BZip;
	UserManager.SerializedDataBlock SerializedDataBlock;
	/// <summary>
	/// Sticky change flag. IsSerializationNeeded ORs container results into it, and only PopInvalid
	/// or a successful Serialize clears it.
	/// </summary>
	bool SerializeNeeded;
	/// <summary>
	/// Set by CleanUnlinkedItems and reset by DeserializeComplete, so freshly loaded data counts as
	/// not yet cleaned.
	/// </summary>
	internal bool CleanUnlinkedItemsPerformed;

	internal System.Collections.ArrayList Containers = new System.Collections.ArrayList();
	internal AutoSerializableContainerBase[] _Containers = new AutoSerializableContainerBase[0];
	
	// Data to serialize and deserialize
	public ItemKeyAndSerializtionList SerializedItems = new ItemKeyAndSerializtionList();
	
	[Serializable]
	[XmlRoot("IKaSL")]
	public class ItemKeyAndSerializtionList
	{
		[XmlArray("Items"), XmlArrayItem("Item", typeof(Item))]
		public System.Collections.ArrayList List = new System.Collections.ArrayList();

		[Serializable]
		public class Item
		{
			[XmlAttribute("T")]
			public ESpecialtyType SpecialtyType;
			
			[XmlAttribute("IK")]
			public string ItemKey;
			
			[XmlAttribute("DK")]
			public string DependencyKey;

			/// <summary>
			/// The linked container's own serialized text; a null or empty value means there is
			/// nothing to deserialize.
			/// </summary>
			[XmlAttribute(DataType = "string", AttributeName = "XML")]
			public string XMLSerialization;

			/// <summary>
			/// Not public, so XmlSerializer leaves it out. ResolveContainer sets it when it links
			/// an entry that carries XML text.
			/// </summary>
			internal bool DeserializationNeeded;

			public enum ESpecialtyType
			{
				[XmlEnum("N")]
				None,
				[XmlEnum("ASG")]
				AutoSerializableGroup,
			}
		}
	}

	public AutoSerializableGroup()
	{
        GameManager.Singleton.StartCoroutine(UpdateCoroutine());
	}
	
	public AutoSerializableGroup(UserManager.SerializedDataBlock data, UserManager.User user) : this()
	{
		// Links the block both ways, so the block can reach its group and its user.
		data.Group = this;
		data.User = user;
		SerializedDataBlock = data;
	}
	
	System.Collections.IEnumerator UpdateCoroutine()
	{
		while (true)
		{
			// Runs on every frame while both keys are held, so holding them resets the containers
			// repeatedly.
			if (LandaVel.Global.DebuggingActive &&
                UnityEngine.Input.GetKey(KeyCode.LeftShift) &&
                UnityEngine.Input.GetKey(KeyCode.R))
			{
                UnityEngine.Debug.Log("Resetting to default values for debuging.");
				foreach (AutoSerializableContainerBase container in Containers)
					container.InstantiateNewItemForDebugging();
				UserManager.LocalUser.AllowSettingsToBeSaved();
			}
			yield return 1;
		}
	}

	internal void DeserializeComplete()
	{
		CleanUnlinkedItemsPerformed = false;
		ResolveContainers(true);
	}
	
	internal override bool PopInvalid()
	{
		bool ret = IsSerializationNeeded();
		SerializeNeeded = false;
		return ret;
	}

	internal void CleanUnlinkedItems()
	{
		// This function removes any serialized items that are not currently tied to any container classes.
		// Trash class versions don't occur often, but they should be fully removed when they do occur.

        ResolveContainers(true);

		System.Collections.ArrayList destination = new System.Collections.ArrayList();
		// Entries are matched by reference, so an entry with the same key as a container's entry
		// but a different object is still removed.
		foreach (ItemKeyAndSerializtionList.Item si in SerializedItems.List)
			foreach (AutoSerializableContainerBase con in Containers)
				if (con.SerializeItem == si)
					destination.Add(si);
		
		// Walks backwards so that RemoveAt does not shift indices that have not been visited yet.
		for (int i = SerializedItems.List.Count - 1; i >= 0; i--)
		{
			if (!destination.Contains(SerializedItems.List[i]))
				SerializedItems.List.RemoveAt(i);
		}
		
		CleanUnlinkedItemsPerformed = true;
	}

	internal AutoSerializableContainer<T> Container<T>(string uniquePath) where T : AutoSerializableItem, new()
	{
		AutoSerializableContainer<T> ret = null;
		
		foreach (AutoSerializableContainerBase cont in Containers)
			if (cont.UniquePath == uniquePath)
			{
				// A path match with the wrong type logs an error, leaves ret null, and a new
				// container of type T is built with the same path.
				if ((cont as AutoSerializableContainer<T>) == null)
					UnityEngine.Debug.LogError("The container named " + uniquePath + " is not the same type as one that was already created.  This means you are not creating unique names between your data types, and this must be resolved.");
				else
					ret = cont as AutoSerializableContainer<T>;
				break;
			}
		
		if (ret == null)
			ret = new AutoSerializableContainer<T>(this, uniquePath);
		ResolveContainer(ret);
		return ret;
	}

	void ResolveContainer(AutoSerializableContainerBase c)
	{
		// Links only containers that have no entry yet. The first entry whose ItemKey equals the
		// path wins, and DependencyKey is not checked here.
		if (c.SerializeItem != null)
			return;
				
		foreach (ItemKeyAndSerializtionList.Item si in SerializedItems.List)
		{
			if (c.UniquePath == si.ItemKey)
			{
				if (c.SerializeItem != si)
				{
					c.SerializeItem = si;

					if (si.XMLSerialization != null && si.XMLSerialization.Length > 0)
						si.DeserializationNeeded = true;
				}
				break;
			}
		}

		if (c.SerializeItem == null)
			return;

		// Entries marked as nested groups get AssureValid called on their container once they are
		// linked.
		if (c.SerializeItem.SpecialtyType == ItemKeyAndSerializtionList.Item.ESpecialtyType.AutoSerializableGroup)
			c.AssureValid();
	}

	internal override void ValidateForSerialization()
	{
		// Unlinked items will cause problems,  they are already cleaned for the most part, but here is
		// a double check.
		System.Collections.ArrayList destination = new System.Collections.ArrayList();
		// Keeps the first occurrence of each ItemKey and DependencyKey pair. For example, entries
		// A/x, A/x, A/y become A/x, A/y.
		for (int i = 0; i < SerializedItems.List.Count; i++)
		{
			bool add = true;
			ItemKeyAndSerializtionList.Item item1 = (ItemKeyAndSerializtionList.Item)SerializedItems.List[i];
			foreach (ItemKeyAndSerializtionList.Item item2 in destination)
				if (LandaVel.Global.IsEqual(item2.ItemKey, item1.ItemKey)
				    && LandaVel.Global.IsEqual(item2.DependencyKey, item1.DependencyKey))
				{
					add = false;
					break;
				}
			
			if (add)
				destination.Add(item1);
		}
		
		UnityEngine.Debug.Log("Validated for serialization, list went from " + SerializedItems.List.Count + " to " + destination.Count + " items");
		SerializedItems.List = destination;
		// A container linked to a dropped duplicate gets its entry added back here through the
		// Contains check.
		UpdateSerializedItems();
	}

	/// <summary>
	/// Reestablish container scene was generated from cached data.
	/// </summary>
	internal void ResolveContainers(bool relink)
	{
		// With relink true, every link is cleared so each container rematches against the current
		// list; with false, existing links stay.
		if (relink)
			foreach (AutoSerializableContainerBase cont in Containers)
				cont.SerializeItem = null;

        UnityEngine.Debug.Log("Resolving " + Containers.Count + " containers to " + SerializedItems.List.Count + " SerializeItems");
		foreach (AutoSerializableContainerBase c in Containers)
			ResolveContainer(c);
	}
	
	void UpdateSerializedItems()
	{
		ResolveContainers(false);

		foreach (AutoSerializableContainerBase c in Containers)
		{
			if (c == null)
                UnityEngine.Debug.Log("Empty entry in list");
			else
			{
                UnityEngine.Debug.Log("Updating serialization for " + c.UniquePath);
				if (c.SerializeItem == null)
				{
                    UnityEngine.Debug.Log("Creating new item");
					// The new entry has no XML, and its SpecialtyType is None. It is not linked to
					// c here; linking waits for the next ResolveContainers.
					ItemKeyAndSerializtionList.Item item = new ItemKeyAndSerializtionList.Item();
					item.ItemKey = c.UniquePath;
					SerializedItems.List.Add(item);
				}
				else if (!SerializedItems.List.Contains(c.SerializeItem))
					SerializedItems.List.Add(c.SerializeItem);
			}
		}
	}
	
    internal bool IsSerializationNeeded()
	{
		foreach (AutoSerializableContainerBase s in Containers)
			SerializeNeeded |= s.PopInvalid();
		
		if (SerializeNeeded)
			UnityEngine.Debug.Log("Serialize needed for group in data");
		
		return SerializeNeeded;
	}

	internal string SerializeToString()
	{
		ValidateForSerialization();
		
        UnityEngine.Debug.Log("Serializing to string, num items=" + SerializedItems.List.Count +
		                   ", num containers=" + Containers.Count);

		return LandaVel.Global.SerializeToString(SerializedItems);
	}
	
	internal byte[] Serialize()
	{
		byte[] data = null;

		try
		{
			string XML = SerializeToString();
            UnityEngine.Debug.Log("Data serialized to " + XML);
			// These uncompressed bytes are used only for the size log, and the compressed array
			// replaces them.
			data = System.Text.Encoding.UTF8.GetBytes(XML);
            UnityEngine.Debug.Log("Binary data size for " + SerializedDataBlock.FieldName + "=" + data.Length);
			
			byte[] compressed = LandaVel.Global.CompressFromString(XML, CompressionMode);
            UnityEngine.Debug.Log("Compressed string data size=" + compressed.Length);
			data = compressed;
			// The flag is cleared only on success. On failure the method returns null, unless
			// debugging is active, in which case the exception is rethrown.
			SerializeNeeded = false;
		}
		catch (System.Exception exception)
		{
            UnityEngine.Debug.LogError("Serialization error.\n\n" + exception);
			if (LandaVel.Global.DebuggingActive)
				throw;
		}
		
		return data;
	}

	internal bool Deserialize(byte[] groupData)
	{
		// Empty or null input returns false and leaves the current list untouched.
		if (groupData == null || groupData.Length == 0)
			return false;

		try
		{
			// Deserialize
			string data = System.Text.Encoding.UTF8.GetString(LandaVel.Global.Decompress(groupData));
			System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(SerializedItems.GetType());
			System.IO.StringReader sr = new System.IO.StringReader(data);
			System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(sr);
			// With no resolver, the reader does not fetch external resources named in the XML.
			reader.XmlResolver = null;
			SerializedItems = (ItemKeyAndSerializtionList)deserializer.Deserialize(reader);
			// Drops the old links and rematches every container against the newly loaded entries.
			DeserializeComplete();
		}
		catch (System.Exception exception)
		{
            // A failure before the assignment keeps the previous list. A failure inside
            // DeserializeComplete comes after the list has already been replaced.
            UnityEngine.Debug.LogWarning("Deserialization error, data will be discarded.\n\n" + exception);
			return false;
		}

		return true;
	}
}
