/*
 * Parses a text asset of key=value entries into ID/text pairs and finds them by ID. An entry's ID
 * is everything before the first '=' and its text is the rest of the line; if braces in it stay
 * unbalanced, later lines are added until the matching '}'. AssureUpdated must run before Find,
 * because it re-parses when the flag is set or the asset's byte count changes, while Find only
 * scans the last parsed Values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Text
{

    [Serializable]
    public class KeyedTextFromTXTFile
    {

        [Serializable]
        public class KeyedText
        {
            public string ID;
            public string Text;
        }

        public bool UpdateKeyedStringsFromTXTFile = true;

        public TextAsset TextFile;

        public KeyedText[] Values;
		/// <summary>
		/// Byte count at the last parse; an edit that leaves the length unchanged only shows up
		/// once the flag is set.
		/// </summary>
		int LastUpdateSize;

        internal void AssureUpdated()
        {
			if (TextFile != null) {
				if (TextFile.bytes.Length!=LastUpdateSize) {
					LastUpdateSize = TextFile.bytes.Length;
					UpdateKeyedStringsFromTXTFile = true;
				}
			}
			if (UpdateKeyedStringsFromTXTFile)
			{
				UpdateFromTextFile();
				UpdateKeyedStringsFromTXTFile = false;
			}
		}

        /// <summary>
        /// Returns the first entry whose ID matches exactly, or null; IDs aren't trimmed, so "KEY =
        /// x" is stored under "KEY " with its space.
        /// </summary>
        internal KeyedText Find(string key)
        {
            foreach (var t in Values)
            {
                if (t.ID == key)
                {
                    return t;
                }
            }
            return null;
        }

        internal void UpdateFromTextFile()
        {
			if (TextFile){


            //2 new lines win, sorry if they use single \n characters in values
            string text = TextFile.text.Replace("\r\n", "\n");
            string[] lines = text.Split(new char[] { '\r', '\n' });

            var l = new List<KeyedText>();
            KeyedText kt = null;

            int brackets = 0;
            foreach (string line in lines)
            {
                bool hadNewLine = false;
                string nl = line;
                if (kt == null)
                {
                    if (!nl.StartsWith("//") && nl.Contains("="))
                    {
                        kt = new KeyedText();
                        l.Add(kt);
                        kt.ID = nl.Split('=')[0];
                        nl = nl.Substring(kt.ID.Length + 1);
                    }
                }
                if (brackets > 0)
                {
                    hadNewLine = true;
                }

                string original = nl;
                // Braces count only inside an entry; a comment or other line outside one is skipped.
                for (int i = 0; kt != null && i < original.Length; i++)
                {
                    char c = original[i];
                    if (c == '}')
                    {
                        brackets--;
                        if (brackets == 0)
                        {
                            // The offset is 1 when nl lost a leading '{', which keeps the cut on
                            // this '}'; the brace and the rest of the line are dropped.
                            nl = nl.Remove(i - (original.Length - nl.Length));
                            hadNewLine = false;
                            if (i == 0 && kt != null)
                            {
                                // A '}' at the very start of a line strips the "\r\n" added after
                                // the previous line: "K={", "A", "B", "}" gives "A\r\nB".
                                kt.Text = kt.Text.Remove(kt.Text.Length - 2);
                            }
                            break;
                        }
                    }
                    else if (c == '{')
                    {

                        if (brackets == 0)
                        {
                            nl = original.Substring(1);
                        }
                        brackets++;
                    }
                }
				if (kt != null)
				{
					kt.Text += nl;
				}
                if (hadNewLine)
                {   
                    kt.Text += "\r\n";
                }
                if (brackets <= 0)
                {
                    if (kt != null)
                    {
                        kt = null;
                    }
                    brackets = 0;
                }
            }
			Values = new KeyedText[l.Count];
			for (int i=0; i<l.Count; i++) {
				Values [i] = l [i];
			}
		}
		}
    }
}
