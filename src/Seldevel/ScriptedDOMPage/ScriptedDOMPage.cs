/*
 * Two value types, a width-and-height size and an X-and-Y position, compare by their two doubles
 * rather than by reference. Their properties are set only in the constructor, and Equals,
 * GetHashCode and the == and != operators agree, so equal instances hash alike.
 */
using System;
using MetaUI;

namespace Seldevel.ScriptedDOMPage
{
	public class ControlElementSize
	{
		public ControlElementSize(double width, double height)
		{
			this.Width = width;
			this.Height = height;
		}

		public double Width { get; private set; }

		public double Height { get; private set; }

		public override string ToString()
		{
			// Renders width, the letter x, then height: width 3 and height 4 give 3x4.
			return $"{Width}x{Height}";
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			var other = obj as ControlElementSize;
			if (other == null)
			{
				return false;
			}
			// Static object.Equals boxes each double and uses double.Equals, so two NaN values
			// count as equal.
			return Equals(other.Width, Width) && Equals(other.Height, Height);
		}
		public override int GetHashCode() => (Width, Height).GetHashCode();
		public static bool operator ==(ControlElementSize a, ControlElementSize b)
		{
			// Two nulls are equal and one null is not, so Equals never runs on a null receiver.
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

			return a.Equals(b);
		}
		public static bool operator !=(ControlElementSize a, ControlElementSize b)
		{
			return !(a == b);
		}
	}

	public class ControlElementPosition
	{
		public ControlElementPosition(double x, double y)
		{
			this.X = x;
			this.Y = y;
		}

		public double X { get; private set; }

		public double Y { get; private set; }

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			var other = obj as ControlElementPosition;
			if (other == null)
			{
				return false;
			}
			return Equals(other.X, X) && Equals(other.Y, Y);
		}
		public override int GetHashCode() => (X, Y).GetHashCode();
		public static bool operator ==(ControlElementPosition a, ControlElementPosition b)
		{
			if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) return true;
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;

			return a.Equals(b);
		}
		public static bool operator !=(ControlElementPosition a, ControlElementPosition b)
		{
			return !(a == b);
		}
	}
}
