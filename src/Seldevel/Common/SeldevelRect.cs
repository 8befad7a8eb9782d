/*
 * A float rectangle that round-trips as "x,y,width,height" text in the invariant culture. ToString
 * writes that form, and Parse reads it back into a new rectangle.
 */
using System.Globalization;

namespace Seldevel.Common
{
    public class SeldevelRect
    {
        public SeldevelRect()
        {

        }

        public SeldevelRect(float x, float y, float width, float height)
        {
	        X = x;
	        Y = y;
	        Width = width;
	        Height = height;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public override string ToString()
        {
            // The invariant culture keeps the decimal point a dot, so cultures with a comma
            // decimal separator cannot clash with the list separator.
            return string.Join(@",", new []
            {
                X.ToString(CultureInfo.InvariantCulture),
                Y.ToString(CultureInfo.InvariantCulture),
                Width.ToString(CultureInfo.InvariantCulture),
                Height.ToString(CultureInfo.InvariantCulture)
            });
        }

        /// <summary>
        /// Instance method that leaves this object unchanged; fewer than four parts throws
        /// IndexOutOfRangeException, and extra parts are ignored.
        /// </summary>
        public SeldevelRect Parse(string str)
        {
            var values = str.Split(',');

            return new SeldevelRect
            {
                X = float.Parse(values[0], CultureInfo.InvariantCulture),
                Y = float.Parse(values[1], CultureInfo.InvariantCulture),
                Width = float.Parse(values[2], CultureInfo.InvariantCulture),
                Height = float.Parse(values[3], CultureInfo.InvariantCulture)
            };
        }
    }
}
