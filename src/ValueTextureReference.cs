/*
 * Exposes a Unity texture as a Value. A Texture2D gives two dimensions and is sampled at
 * normalized coordinates, while any other texture type falls back to the base Value behaviour.
 */
using UnityEngine;
using LandaVel;



/// <summary>
/// A value that links to a unity Texture, such as a Texture, Texture3D or Texture2D.
/// </summary>
public class ValueTextureReference : Value
{

	#region Texture
	[SerializeField]
	Texture _TextureReference;
	
	public Texture TextureReference {
		get {
			return _TextureReference;
		}
		set {
			if (_TextureReference != value) {
				// The dimension count is reset on every change and set to 2 only for a Texture2D.
				_NumDimensions = 0;
				_TextureReference = value;
				
				//Super Ugly++, and adds a references which could get lost on build.
				//Need extinsible inheritance, with unity script referenes, interfaces.
				
				if (_TextureReference as Texture2D) 
					_NumDimensions = 2;
	
				Changed ();
			}
		}
	}


	/// <summary>
	/// Pads short input with zeros, so [0.3] becomes (0.3, 0). Coordinates beyond the second are
	/// ignored.
	/// </summary>
	Vector2 ToNormalizedVector2 (float[] coordinate)
	{
		if (coordinate.Length < 2) {
			float[] tmp = new float[2];
			for (int i = 0; i < coordinate.Length; i++)
				tmp [i] = coordinate [i];
			coordinate = tmp;
		}

		return new Vector2 (coordinate [0], coordinate [1]);
	}
	
	public  override Color GetColor (params float[] coordinate)
	{		
		
		if (TextureReference as Texture2D) {			
			Vector2 c = ToNormalizedVector2 (coordinate);
			Texture2D tex = (TextureReference as Texture2D);
			// Each coordinate is clamped to 0..1, scaled by the texture size and truncated. For
			// example, x 0.5 on a width of 256 picks column 128.
			Point2DInt pixel = new Point2DInt ((int) (tex.width * Mathf.Clamp01(c.x)),
				(int) (tex.height * Mathf.Clamp01(c.y)));
			Color color = tex.GetPixel (pixel.X, pixel.Y);
			PostProcessColor (ref color);
			return color;
		}
		
		return base.GetColor(coordinate);
	}

	public override void FillLineSegmentWithoutPostProcess<T> (T[] valuesGeneric, int startIndex, int numValues, float[] startCoordiante, float[] endCoordiante)
	{
		if (typeof(T) == typeof(Color) && (TextureReference as Texture2D)) {
			Color[] values = (Color[])(object)valuesGeneric;
			
			Texture2D tex = (TextureReference as Texture2D);
			
			Vector2 startCoord = ToNormalizedVector2 (startCoordiante);
			Vector2 endCoord = ToNormalizedVector2 (endCoordiante);
		
			// Samples step/numValues of the way from start to end. Four values therefore land at
			// 0, 0.25, 0.5 and 0.75, and the end point itself is not sampled. No post-processing
			// is applied here.
			float inc = 1f / numValues;
			int iValue = startIndex;

			for (int step = 0; step < numValues; step++)
			{
				float amt = step * inc;
				Vector2 c = Vector2.Lerp(startCoord, endCoord, amt);
				values[iValue] = tex.GetPixel ((int) (tex.width * Mathf.Clamp01(c.x)), (int) (tex.height * Mathf.Clamp01(c.y)));
				iValue++;
			}
		} else {
			base.FillLineSegmentWithoutPostProcess<T> (valuesGeneric, startIndex, numValues, startCoordiante, endCoordiante);
		}
	}
	#endregion


}
