/*
 * Mutable integer grid point compared by value through X and Y, with copy, uniform and two-value
 * constructors and operators that return new instances.
 */
using System;

namespace LandaVel
{
	[System.Serializable]
	public class Point2DInt : IEquatable<Point2DInt>
	{
		public int X;
		public int Y;

		public Point2DInt()
		{
		}
		public Point2DInt(int ix)
		{
			X = ix;
			Y = ix;
		}
		public Point2DInt(int ix, int iy)
		{
			X = ix;
			Y = iy;
		}
		public Point2DInt(Point2DInt p)
		{
			X = p.X;
			Y = p.Y;
		}

		public override string ToString()
		{
			return "Point2DInt <x=" + X + ", y=" + Y + ">";
		}

		/// <summary>
		/// Returns the four edge neighbours in the order +Y, +X, -Y, -X; e.g. (2,3) gives (2,4),
		/// (3,3), (2,2), (1,3).
		/// </summary>
		internal static Point2DInt[] EdgeCoordinatesXY(int X, int Y)
		{
			Point2DInt[] coords = new Point2DInt[4];
			coords[0] = new Point2DInt(X, Y + 1);
			coords[1] = new Point2DInt(X + 1, Y);
			coords[2] = new Point2DInt(X, Y - 1);
			coords[3] = new Point2DInt(X - 1, Y);
			return coords;
		}
		internal Point2DInt[] EdgeCoordinates
		{
			get { return EdgeCoordinatesXY(X, Y); }
		}
		// Implements the Equals() method of the IEquatable interface.
		public bool Equals(Point2DInt obj)
		{
			if (this.X == obj.X && this.Y == obj.Y)
			{
				return true;
			}

			else
			{
				return false;
			}
		}
		public override bool Equals(object obj)
		{
			// A null argument falls back to object.Equals, which is false for this non-null
			// instance; any other type throws InvalidCastException rather than returning false.
			if (obj == null) return base.Equals(obj);

			if (!(obj is Point2DInt))
				throw new InvalidCastException("The 'obj' argument is not a Point2DInt object.");
			else
				return Equals(obj as Point2DInt);
		}
		// Operators
		public static Point2DInt operator -(Point2DInt c) { return new Point2DInt() { X = -c.X, Y = -c.Y }; }
		public static Point2DInt operator +(Point2DInt c1, Point2DInt c2) { return new Point2DInt() { X = c1.X + c2.X, Y = c1.Y + c2.Y }; }
		public static Point2DInt operator -(Point2DInt c1, Point2DInt c2) { return new Point2DInt() { X = c1.X - c2.X, Y = c1.Y - c2.Y }; }
	}
}
