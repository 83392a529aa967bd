/*
 * Supplies translated strings from key=value text assets. Each enabled Translator registers in a
 * static list and re-parses its asset when it changes. Translate searches the translator's own
 * asset, while TranslateFromInstantiated searches every registered one in enable order.
 * Translation and SerializableTranslation wrap a key, resolve it lazily through these lookups and
 * cache the result, falling back to the key itself when no asset has it.
 */
using System.Collections.Generic;
using LandaVel;
using UnityEngine;
using System;

[AddComponentMenu("Harlow Scripts/Translator")]
[ExecuteInEditMode]
public class Translator : LandaVel.AdvancedMonoBehavior
{

    [Serializable]
    public class Translation
    {
        string _Text;

        Translator _Translator;

        
		internal delegate void ModifyStringContentsDelegate (ref string translation);

		public string _Key;

		ModifyStringContentsDelegate _DelegatePostProcessTranslation;
		public Translation()
        {
        }
        public Translation(string key)
        {
            Key = key;
        }
        public Translation(string key, Translator translator)
        {
            _Translator = translator;
            Key = key;
        }

        internal Translator TranslatorRef
        {
            get
            {
                return _Translator;
            }
            set
            {
                _Translator = value;
            }
        }

        internal string Text
        {
            get
            {
                // Null and empty both count as unresolved, so an empty result is looked up again
                // on each read.
                if (_Text == null || _Text.Length==0)
                {
                    _Text = null;
                    if (_Translator != null)
                    {
                        _Text = _Translator.Translate(Key);
						Debug.Log("Translating "+Key+" failed");
                    }
                    // Translate returns the key itself on a miss, so a result equal to the key
                    // falls through to the search over all registered translators.
                    if (_Text == null || _Text.Equals (Key)) {
						_Text = Translator.TranslateFromInstantiated (Key);
					}
					if (_Text != null) {
						PostProcessText ();
					}
                }
                return _Text;
            }
            set
            {
                _Text = value;
				PostProcessText ();
                // With the key cleared, only a new Key assignment discards this text.
                _Key = null;

            }
        }

		void PostProcessText()
		{
			if (_Text != null) {
				if (DelegatePostProcessText != null) {
					DelegatePostProcessText (ref _Text);
				}
			}
		}

        public string Key
        {
            get
            {
                return _Key;
            }
            set
            {
                // Only a different key clears the cached text; reassigning the same key keeps it.
                if (!Global.IsEqual(_Key, value))
                {
                    _Key = value;
                    _Text = null;
                }
            }
        }
        public override string ToString()
        {
            return Text;
        }

        public bool IsSet
        {
            get
            {
                if (Text != null && Text.Length > 0)
                {
                    return true;
                }
                return false;
            }
        }

		internal ModifyStringContentsDelegate DelegatePostProcessText
		{
			get
			{
				return _DelegatePostProcessTranslation;
			}
			set
			{
				_DelegatePostProcessTranslation = value;
                // Cached text already holds the old processing, so it is cleared to be rebuilt
                // from the key; text set directly has no key to rebuild from and is kept.
                if (_Key != null)
                    _Text = null;
            }
		}

		/// <summary>
		/// A null Translation converts to an empty string instead of throwing.
		/// </summary>
		public static implicit operator string(Translation t)
		{
			if (t == null) return String.Empty;
			return t.ToString();
		}

        
    }


    [Serializable]
    public class SerializableTranslation
    {
        public string _Key;

        string _Text;
        public SerializableTranslation()
        {

        }

        internal string Text
        {
            get
            {
                if (_Text == null) {
                    // Unlike Translation, a fallback to the key is cached too, so translators
                    // registered later are not consulted for this instance.
                    _Text = TranslateFromInstantiated(_Key);
                }
                return _Text;
            }
        }


        public override string ToString()
        {
            return Text;
        }
        public static implicit operator string(SerializableTranslation t)
        {
            if (t == null) return String.Empty;
            return t.ToString();
        }
    }

    public Text.KeyedTextFromTXTFile KeyedStringsFromTXTFile = new Text.KeyedTextFromTXTFile();

    /// <summary>
    /// Shared by all instances; OnEnable and OnDisable limit it to enabled translators, and its
    /// order decides which asset wins a key found in several.
    /// </summary>
    protected static List<Translator> Translators = new List<Translator>();
    void AssureUpdated()
    {
        KeyedStringsFromTXTFile.AssureUpdated();
    }
    void Update()
    {
        AssureUpdated();
    }
    void OnEnable()
    {
        Translators.Add(this);
    }
    void OnDisable()
    {
		Translators.Remove (this);
    }
    internal string Translate(string key)
    {
        AssureUpdated();
        var k = KeyedStringsFromTXTFile.Find(key);
        if (k != null)
        {
            return k.Text;
        }

		Debug.Log("Could not find text for key "+key+" in "+this.name);
        return key;
    }
	static internal string TranslateFromInstantiated(string key)
	{
		// Each translator is brought up to date before its lookup, so an asset edit is seen even
		// before that translator's own Update runs.
		foreach (Translator t in Translators)
		{
			t.AssureUpdated();
			Text.KeyedTextFromTXTFile.KeyedText k = t.KeyedStringsFromTXTFile.Find(key);
			if (k != null) return k.Text;
		}
		return key;
	}
}
