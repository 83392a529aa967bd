/*
 * Keeps a generic key/value map that Unity can serialize, using two parallel lists because Unity
 * does not serialize Dictionary. Data moves through three layers: the serialized lists, a lazily
 * built Entry list (also the list the inline GUI selector edits) and a lazily built Dictionary
 * cache. SaveDictionary copies the Dictionary back into the Entry list, and SaveEntries writes the
 * Entry list into the serialized lists and drops the cache so the next read rebuilds it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LandaVel;

namespace LandaVel
{
	[System.Serializable]
	public class SerializedDictionary<TKey, TValue>
	{
		protected Entry _DefaultEntry;
		public class Entry : System.ICloneable
		{
			public TKey	Key;
			public TValue	Value;
			public Entry( TKey key, TValue entry ) { Key = key; Value = entry; }
			public Entry() {
				Key = default( TKey );
				Value = default( TValue );
			}
			#region ICloneable implementation
			public object Clone ()
			{
				// A shallow copy: Key and Value are shared when they are reference types.
				Entry cloned = new Entry( Key, Value );
				return cloned;
			}
			#endregion
		}
		
		/// <summary>
		/// Keys and values are paired by index.
		/// </summary>
		[SerializeField]
		protected List<TKey>	SerializedKeys = new List<TKey>();
		[SerializeField]
		protected List<TValue>	SerializedValues = new List<TValue>();
		
		List<Entry> _EntriesInternal;
		Dictionary<TKey, TValue> _Dictionary;
		
		/// <summary>
		/// Returned by Get for any key that is absent.
		/// </summary>
		public TValue Default;
		
		public virtual Entry DefaultEntry { get { return _DefaultEntry; } set { _DefaultEntry = value; } }
		
		/// <summary>
		/// Built once, lazily, from the serialized lists; entries added later are kept until
		/// SaveEntries stores them. A missing value pairs its key with
		/// default(TValue), so two keys and one value give entries (k0,v0) and (k1,default).
		/// </summary>
		internal List<Entry> EntriesInternal { get {
				if ( _EntriesInternal == null ) {
					_EntriesInternal = new List<Entry>();
					for ( int iKey = 0; iKey < SerializedKeys.Count; iKey++ ) {
						_EntriesInternal.Add( new Entry( SerializedKeys[iKey], ( iKey < SerializedValues.Count ) ? SerializedValues[iKey] : default( TValue ) ) );
					}
				}
				return _EntriesInternal;
			} }
		public Dictionary<TKey, TValue> Dictionary { get {
				if ( _Dictionary == null ) {
					_Dictionary = new Dictionary<TKey, TValue>();
					foreach ( Entry entry in EntriesInternal ) {
						// Dictionary.Add throws ArgumentException when two entries carry the same
						// key.
						_Dictionary.Add( entry.Key, entry.Value );
					}
				}
				return _Dictionary;
			}
		}
		public void SaveDictionary() {
			if ( _EntriesInternal != null ) {
				// Clears in place rather than replacing, so the Selector keeps editing the same
				// list object.
				_EntriesInternal.Clear();
			}
			foreach ( TKey key in Dictionary.Keys ) {
				EntriesInternal.Add( new Entry( key, _Dictionary[key] ) );
			}
		}
		public void SaveEntries() {
			SerializedValues.Clear();
			SerializedKeys.Clear();
			// Dropping the cache makes the next Dictionary read reflect the entries just saved.
			_Dictionary = null;
			foreach ( Entry entry in EntriesInternal ) {
				SerializedKeys.Add( entry.Key );
				SerializedValues.Add( entry.Value );
			}
		}
		public TValue Get( TKey key ) {
			if ( Dictionary.ContainsKey( key ) ) {
				return Dictionary[key];
			}
			return Default;
		}
		
		public TValue Assure( TKey key, TValue defaultValue ) {
			if ( Dictionary.ContainsKey( key ) ) {
				return Dictionary[key];
			}
			// The new pair lands in the Dictionary and the Entry list but reaches the serialized
			// lists only after a later SaveEntries.
			Dictionary.Add( key, defaultValue );
			SaveDictionary();
			return Dictionary[key];
		}
		
		GUIInlineListSelectionHandler<Entry> _Selector;
		public GUIInlineListSelectionHandler<Entry>	Selector { get {
				if ( _Selector == null ) {
					_Selector = new GUIInlineListSelectionHandler<Entry>();
					_Selector.ObjectList = EntriesInternal;
					_Selector.ElementsPerLine = 1;
					GUIInlineListSelectionHandler<Entry>.DNewEntry<Entry> oldDelegate = _Selector.DelegateNewEntry;
					// When DefaultEntry is set, every new row is that same Entry object rather
					// than a copy. Otherwise the selector's original factory runs.
					_Selector.DelegateNewEntry = delegate {
						return DefaultEntry != null ? DefaultEntry : oldDelegate();
					};
				}
				_Selector.ObjectList = EntriesInternal;
				return _Selector;
			} }
	}
}
