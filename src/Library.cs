/*
 * Resolves named image references against registered Library components and falls back to a web
 * download. Enabled libraries join a static list. An Image reference first searches every library
 * for a texture whose prefix plus name equals its own prefix plus key. When that fails after
 * loading completes, it requests LibraryBaseURL + prefix + key + postfix once. A found library
 * also hands the reference its prefix, postfix and Facebook prefix.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LandaVel;

[AddComponentMenu("Custom Scripts/Library")]
public class Library : AdvancedMonoBehavior
{
	/// <summary>
	/// Shared by all Library components and pruned through Global.RemoveNull each time Libraries is
	/// read.
	/// </summary>
	static List<Library> _Libraries = new List<Library>();
	public string LibraryPrefixForEntry;
	public string LibraryPostfixForImage = ".png";
	public string FacebookPrefix = "FB";
	public Texture2D[] Images = new Texture2D[0];
	internal Texture2D AssetImage( string nameIn ) {
		foreach ( Texture2D image in Images ) {
			if ( image != null && Global.IsEqual( image.name, nameIn ) ) {
				return image;
			}
		}
		return null;
	}
	
	static List<Library> Libraries { get { LandaVel.Global.RemoveNull( _Libraries ); return _Libraries; } }
	
	[System.Serializable]
	public class Reference
	{
		public string _Key;
		/// <summary>
		/// Set on the first request and never reset, even when Key changes, so each reference
		/// fetches at most once.
		/// </summary>
		bool URLRequested = false;
		string _LibraryPrefix;
		string _LibraryPostfix;
		string _LibraryFBPrefix = "FB";
		string LibraryPostfix { get {
				if ( _LibraryPostfix != null ) { return _LibraryPostfix; }
				return DefaultLibraryPostfix;
			}
		}
		protected virtual string DefaultLibraryPostfix { get { return string.Empty; } }
		internal string LibraryPrefix {
			set {
				if ( _LibraryPrefix != value ) {
					_LibraryPrefix = value;
				}
			}
		}
		internal string LibraryKey {
			get {
				// A null prefix concatenates as empty, so prefix "Items/" with key "Sword" gives
				// "Items/Sword", and no prefix gives "Sword".
				string name = _LibraryPrefix;
				name += Key;
				return name;
			}
		}
		internal string ResolvedWWWLibPath {
			get {
				string resolvedPath = _LibraryPrefix;
				resolvedPath += this.Key;
				// For example "Items/" + "Sword" + ".png" gives "Items/Sword.png".
				resolvedPath += LibraryPostfix;
				
				return resolvedPath;
			}
		}
		protected delegate void AttemptResolveDelegate( WWW www );
		protected void AttemptResolve( AttemptResolveDelegate d ) {
			// A reference with no prefix never fetches.
			if ( !URLRequested && _LibraryPrefix != null ) {
				URLRequested = true;
				string baseURL = UserManager.Singleton.LibraryBaseURL + this.ResolvedWWWLibPath;
				BaseGameManager.GetURL( baseURL, delegate(WWW www ) {
					Debug.Log( "Got the thing back" );
					d( www );
				});
			}
		}
		internal string ResolvedWWWFacebookLibPath {
			get {
				string resolvedPath = _LibraryPrefix;
				// The Facebook prefix goes between the library prefix and the key, giving
				// "Items/FBSword.png".
				resolvedPath += this._LibraryFBPrefix;
				resolvedPath += this.Key;
				resolvedPath += LibraryPostfix;
				return resolvedPath;
			}
		}
		internal Library ResolvedLibrary { set {
				// Only Image references take over a library's naming settings.
				if ( this is Library.Image ) {
					_LibraryPrefix = value.LibraryPrefixForEntry;
					_LibraryPostfix = value.LibraryPostfixForImage;
					_LibraryFBPrefix = value.FacebookPrefix;
				}
			}
		}
		/// <summary>
		/// Changing the key drops any cached asset through ReleaseReference.
		/// </summary>
		internal string Key { get { return _Key; } set { _Key = value; ReleaseReference(); } }
		protected virtual void ReleaseReference() { Debug.LogWarning( "Override this and release the reference.  Likely the key has been changed" ); }
	}
	[System.Serializable]
	public class Image : Reference
	{
		Texture2D _Image;
		protected override string DefaultLibraryPostfix {
			get {
				return ".png";
			}
		}
		internal Texture2D ImageRef { get {
				if ( _Image == null ) {
					// The library lookup runs on every read while the image is missing, and the
					// download is tried only once loading is complete.
					Resolve( this );
					if ( _Image == null && Global.IsLoadingComplete ) {
						AttemptResolve( AttemptResolveComplete );
					}
				}
				return _Image;
			}
			set {
				this._Image = value;
				// Writes _Key directly, which bypasses the Key setter so the image just assigned
				// is not released.
				if ( _Image != null ) { _Key = _Image.name; }
			}
		}
		void AttemptResolveComplete( WWW www ) {
			Texture2D tempImage = www.texture;
			if ( tempImage != null ) {
				// A downloaded texture of exactly 8 by 8 is discarded and leaves the image null.
				// Because the request flag stays set, no retry follows.
				if ( tempImage.width != 8 || tempImage.height != 8 ) {
					_Image = tempImage;
				}
			}
		}
		protected override void ReleaseReference() { _Image = null; }
		public static implicit operator Texture2D(Image val) { return val.ImageRef; }
	}
	internal static bool Resolve( Reference reference ) {
		foreach ( Library library in Libraries ) {
			//Attempt to resolve the library entry directly from the desired map.
			if ( typeof( Library.Image ) == reference.GetType() ) {
				foreach ( Texture2D tex in library.Images ) {
					if ( tex ) {
						string tempKey = library.LibraryPrefixForEntry;
						tempKey += tex.name;
						if ( tempKey == reference.LibraryKey ) {
							( (Library.Image) reference ).ImageRef = tex;
							reference.ResolvedLibrary = library;
							return true;
						}
					}
				}
			}
		}
		return false;
	}
	internal Image New( Texture2D image ) {
		// The prefix is set before Key, so the reference resolves under this library's naming.
		return new Image() { LibraryPrefix = this.LibraryPrefixForEntry, Key = image.name };
	}
	
	void OnEnable() {
		Libraries.Add( this );
	}
	void OnDisable() {
		Libraries.Remove( this );
	}
}
