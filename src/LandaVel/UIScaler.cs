using UnityEngine;
using System.Linq;
using System.Collections.Generic;

//This helps make the size of each ui element consistent when playing at different resolutions.
//The source GUI will be scaled to fit the target in such a way that the corners of the elements in your GUI
//will correspond with the corners in other resolutions


//The GUI elements should be the right width for 1600 x 1000 resoltion.  

//Use UIScaler.X instead of int 

namespace LandaVel {
public class UIScaler {

		private const int OriginalSourceResX = 1600;
		private const int OriginalSourceResY = 1000;
		
		internal static Dictionary <GUISkin,GUISkin> SkinCopies = new Dictionary<GUISkin, GUISkin>();
		
		private static Point2DInt	SourceRes;

		public static bool	IsEnabled = false;

		private static int SourceResolutionX {
			get {				
				// The virtual resolution is the live screen size, so X and Y scale with the
				// current screen.
				return Screen.width;
			}
		}
	
		
		
		private static int SourceResolutionY {
			get {
			
				return Screen.height;
			}
		}
		
		
		//get the ratio from source (where the coordinates were made to fit (1600,1000))
		public static float OriginalToSourceRatio {
			get {
				// The source height over the 1000 original height; a height of 500 gives 0.5.
				return (SourceResolutionY / (float)OriginalSourceResY);
			}
		}
		
		
		
		#region Layout area helpers
		
		//pass in the world output from a game object.  We want a rect that starts at the object and goes to the the edge of the screen
		public static Rect	LayoutAreaOnSideOfWorldPoint (Vector3 worldPoint, float worldOffset, bool onRight, float normalizedMinimumHeight) {
			Vector3 otherPointWorldBoundingBox = Camera.main.WorldToScreenPoint(worldPoint + new Vector3(worldOffset,worldOffset,0));
			Vector3 pointScreenPoint = Camera.main.WorldToScreenPoint(worldPoint);
			
			// Screen-space radius, taken from the projections of the point and the offset point;
			// the rect starts this far to the right of the object.
			float bbSphereScreenRadius = (otherPointWorldBoundingBox - pointScreenPoint).magnitude;
			
			
			pointScreenPoint.x += bbSphereScreenRadius;
			
			float minHeight = X(normalizedMinimumHeight);
			// Screen points have a bottom-left origin and GUI a top-left one, so y is flipped.
			// Half the minimum height is subtracted to centre the rect on the point.
			float top = Screen.height-pointScreenPoint.y-Y(normalizedMinimumHeight*.5f);
			return new Rect(XFromScreen((int)pointScreenPoint.x), YFromScreen((int)top), XFromScreen(Screen.width - (int)pointScreenPoint.x), Y(normalizedMinimumHeight));
		}
		
		#endregion
		
		
		public static void Enable() {
			Matrix4x4 m = Matrix4x4.Scale(new Vector3(Screen.width / (float)SourceResolutionX, Screen.height / (float)SourceResolutionY, 1));
			GUI.matrix = m;
			
			GUI.matrix = Matrix4x4.identity;
			// Enable leaves GUI.matrix as identity; what it changes is the flag checked by
			// AssureEnabled.
			IsEnabled = true;

		}	
		
		public static void Disable() {
			IsEnabled = false;
			GUI.matrix = Matrix4x4.identity;
		}
		
		
		private static void AssureEnabled() {
			if (!IsEnabled)
				Debug.LogError("You must call UIScaler.Enable() before using it's methods");
		}

		//takes a value from 0-1	
		public static int X(float normalizesPos) {
			AssureEnabled();		

			// Truncates toward zero: X(0.25) on a 1600-wide screen gives 400.
			return (int)(SourceResolutionX*(normalizesPos));
		}
		
		public static int Y(float normalizesPos) {
			AssureEnabled();
			return (int)(SourceResolutionY*(normalizesPos));
		}
		
		//takes a value from 0-1 in the screen res	
		public static int ScreenX(float normalizesPos) {
			AssureEnabled();

			return (int)(Screen.width*(normalizesPos));
		}

		public static int ScreenY(float normalizesPos) {
			AssureEnabled();
			return (int)(Screen.height*(normalizesPos));
		}
		
		public static int VirtualScreenWidth () {
			AssureEnabled();
			return SourceResolutionX;
		}
		
		public static int VirtualScreenHeight () {	
			AssureEnabled();
			return SourceResolutionY;
		}
		
		public static int VirtualCenterX () {	
			AssureEnabled();
			return SourceResolutionX/2;
		}
		
		public static int VirtualCenterY () {	
			AssureEnabled();
			return SourceResolutionY/2;
		}
		
		
		public static int XFromScreen(int val) {
			AssureEnabled();

			// Pixels go to a fraction and back, so with the virtual size equal to the screen this
			// returns about val, possibly one less after float rounding.
			return X((float)val/Screen.width);
		}
		
		public static int YFromScreen(int val) {
			AssureEnabled();
			return Y((float)val/Screen.height);
		}
		
		public static Vector2 CurrentResolution() {
			// Zero is guarded so the ratio below never divides by zero width.
			if (SourceResolutionX == 0)
				return new Vector2(Screen.width,Screen.height);
			else
				return new Vector2(SourceResolutionX,SourceResolutionY);
		}
		
		public static float CurrentXtoYRatio() {
			return CurrentResolution().x/CurrentResolution().y;
		}
		
		
		public static void Enable(GUISkin skin)  {
			Enable (skin,0);
		}
		
	
		static GUIStyle AdjustStyle(GUIStyle style) {
			GUIStyle	s = new GUIStyle(style);
			int	fontSize = style.fontSize;
			// A font size of zero or less means the default, taken as 32.
			if (fontSize <= 0)
				fontSize = 32;
			// Integer math, multiplying first to keep precision: size 32 on a 1080-high screen
			// with UIScalerHeight 720 gives 48. UIScalerHeight must not be zero.
			s.fontSize = fontSize*Screen.height/BaseGameManager.Singleton.UIScalerHeight;
			return s; 
		}
		public static void Enable(GUISkin skin,int fontIndex)  {
			Enable ();			//always enable, in case we dont have a skin

			if (skin) {
				
				// Copies are cached per source skin, so fonts keep the screen height at first use
				// and are not rebuilt after a resolution change.
				if (!SkinCopies.ContainsKey(skin))			//do the work of copying
				{
					//copy the skin so we don't change the original
					GUISkin	s = ScriptableObject.CreateInstance<GUISkin>();
					// Cached before filling in, and GUI.skin points at the copy, so the
					// adjustments below land in the cached copy.
					SkinCopies[skin] = s;
					
					GUI.skin = s;
					GUI.skin.font = skin.font;	
					
					//adjust all the custom fonts
					GUI.skin.button = AdjustStyle(skin.button);
					GUI.skin.box = AdjustStyle(skin.box);
					GUI.skin.label = AdjustStyle(skin.label);
					GUI.skin.textArea = AdjustStyle(skin.textArea);
					GUI.skin.textField = AdjustStyle(skin.textField);
					GUI.skin.toggle = AdjustStyle(skin.toggle);
					GUI.skin.window = AdjustStyle(skin.window);
				
				GUI.skin.horizontalScrollbar = AdjustStyle(skin.horizontalScrollbar);
				GUI.skin.horizontalScrollbarLeftButton = AdjustStyle(skin.horizontalScrollbarLeftButton);
				GUI.skin.horizontalScrollbarRightButton = AdjustStyle(skin.horizontalScrollbarRightButton);
				GUI.skin.horizontalScrollbarThumb = AdjustStyle(skin.horizontalScrollbarThumb);
				GUI.skin.horizontalSliderThumb = AdjustStyle(skin.horizontalSliderThumb);
				GUI.skin.horizontalSlider = AdjustStyle(skin.horizontalSlider);
				GUI.skin.verticalScrollbar = AdjustStyle(skin.verticalScrollbar);
				GUI.skin.verticalScrollbarDownButton = AdjustStyle(skin.verticalScrollbarDownButton);
				GUI.skin.verticalScrollbarUpButton = AdjustStyle(skin.verticalScrollbarUpButton);
				GUI.skin.verticalScrollbarThumb = AdjustStyle(skin.verticalScrollbarThumb);
				GUI.skin.verticalSliderThumb = AdjustStyle(skin.verticalSliderThumb);
				GUI.skin.verticalSlider = AdjustStyle(skin.verticalSlider);
				
				//copy the custom fonts
				GUI.skin.customStyles.Initialize();
				// Null custom styles are dropped, so indexes may differ from the source skin.
				foreach (GUIStyle style in skin.customStyles) {
					if (style != null) {
						//make necessary adjustments
						GUI.skin.customStyles = Global.Append(GUI.skin.customStyles, AdjustStyle(style));
					}
				}
		}	
		 // The cached copy becomes the active skin on every call.
		 GUI.skin = SkinCopies[skin];					
		}
		 
		 if (SourceRes == null )
			 return;
			
   		}
		
		public static int CurrentNormalizedX(float x)
				{
					if (IsEnabled)
						return X(x);
					else
						return (int)(x*Screen.width);
				}
		
					
		public static int CurrentNormalizedY(float y)
				{
					if (IsEnabled)
						return Y(y);
					else
						return (int)(y*Screen.height);
				}	

	
		public static void GUILayoutLabelCenterHorizontal (Texture2D sourceImage, float scale) {
			GUILayout.BeginHorizontal ();
			GUILayout.FlexibleSpace();
			// The image is scaled by virtual width over 1600; at scale 1 on an 800-wide screen it
			// is halved.
			Global.GUILayoutLabel(scale*(VirtualScreenWidth()/(float)OriginalSourceResX),sourceImage);	
			GUILayout.FlexibleSpace();
			
			GUILayout.EndHorizontal();
			}

		public static void GUILayoutLabel (Texture2D sourceImage, float scale) {
			Global.GUILayoutLabel(scale*(VirtualScreenWidth()/(float)OriginalSourceResX),sourceImage);
		}
			
		//normalized 0-1, 1 is the width of the screen
			public static void GUILayoutSpacer(float x, float y) {
				// Both width and height use X, so the spacer is square in screen-width units.
				GUILayout.Label ("",GUILayout.Width(X(x)), GUILayout.Height (X(y)));
			}
			
			//normalized 0-100, 100 is the width of the screen
			public static void GUILayoutSpacer(float normalizedSize) {
				// The argument is a percentage: 1 becomes 0.01 of the screen width, which is the
				// default spacer.
				normalizedSize *= .01f;
				GUILayout.Label ("",GUILayout.Width(X(normalizedSize)), GUILayout.Height(X(normalizedSize)));
			}
			
			public static void GUILayoutSpacer() {
				GUILayoutSpacer(1);
			}
}

}
