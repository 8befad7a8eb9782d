// Stands in for the NGraphics library (not served by any registry): the value types the graph
// drawing code uses (Color, Colors, Font, Size, Rect, Point, Pen, Brush, SolidBrush, TextAlignment,
// TextMetrics).
using System;

namespace NGraphics
{
    /// <summary>
    /// Colour with red, green, blue and alpha as fractions from 0 to 1.
    /// </summary>
    public struct Color
    {
        public double Red;
        public double Green;
        public double Blue;
        public double Alpha;

        public Color(double red, double green, double blue, double alpha = 1)
        {
            Red = red;
            Green = green;
            Blue = blue;
            Alpha = alpha;
        }

        public Color WithAlpha(double alpha)
        {
            return new Color(Red, Green, Blue, alpha);
        }

        /// <summary>
        /// Hue is a fraction of a turn (0 to 1); saturation and brightness run from 0 to 1.
        /// </summary>
        public static Color FromHSB(double hue, double saturation, double brightness, double alpha = 1)
        {
            var h = (hue - Math.Floor(hue)) * 6;
            var i = (int)h;
            var f = h - i;
            var p = brightness * (1 - saturation);
            var q = brightness * (1 - saturation * f);
            var t = brightness * (1 - saturation * (1 - f));
            switch (i)
            {
                case 0: return new Color(brightness, t, p, alpha);
                case 1: return new Color(q, brightness, p, alpha);
                case 2: return new Color(p, brightness, t, alpha);
                case 3: return new Color(p, q, brightness, alpha);
                case 4: return new Color(t, p, brightness, alpha);
                default: return new Color(brightness, p, q, alpha);
            }
        }
    }

    public static class Colors
    {
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color LightGray = new Color(0xD3 / 255.0, 0xD3 / 255.0, 0xD3 / 255.0);
        public static readonly Color LightBlue = new Color(0xAD / 255.0, 0xD8 / 255.0, 0xE6 / 255.0);
    }

    public class Font
    {
        public string Family { get; }
        public double Size { get; }

        public Font(string family, double size)
        {
            Family = family;
            Size = size;
        }
    }

    public struct Size
    {
        public double Width;
        public double Height;

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    public struct Point
    {
        public double X;
        public double Y;

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Rect
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rect(Size size)
            : this(0, 0, size.Width, size.Height)
        {
        }

        public double Bottom => Y + Height;

        /// <summary>
        /// Grows the rectangle by dx on the left and right and by dy on the top and bottom;
        /// negative values shrink it.
        /// </summary>
        public void Inflate(double dx, double dy)
        {
            X -= dx;
            Y -= dy;
            Width += 2 * dx;
            Height += 2 * dy;
        }
    }

    public class Pen
    {
        public Color Color { get; }
        public double Width { get; }

        public Pen(Color color, double width = 1)
        {
            Color = color;
            Width = width;
        }
    }

    public abstract class Brush
    {
    }

    public class SolidBrush : Brush
    {
        public Color Color { get; }

        public SolidBrush(Color color)
        {
            Color = color;
        }
    }

    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Measured text: its advance width, and a size whose height is one line (ascent plus descent).
    /// </summary>
    public class TextMetrics
    {
        public double Width { get; }
        public Size Size { get; }

        public TextMetrics(double width, double height)
        {
            Width = width;
            Size = new Size(width, height);
        }
    }
}
