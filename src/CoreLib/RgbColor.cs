/*
 * Holds a colour as a packed 24-bit RGB integer plus a separate alpha byte, and builds it from
 * bytes, 0–1 fractions, a hex string or HSV values. The channel getters slice bytes out of the
 * packed value. The named colours, the fraction overload and FromHsv all end up in the byte-based
 * FromRgb or in the constructor. The HexString output has no alpha.
 */
using System;

namespace CoreLib
{
    public class RgbColor
    {
        /// <summary>
        /// Laid out as 0xRRGGBB; bits above the low 24 are ignored by the getters.
        /// </summary>
        private int rgb;

        public RgbColor(int rgb, byte alpha = 255)
        {
            this.rgb = rgb;
            Alpha = alpha;
        }

        /// <summary>
        /// Each access parses the hex again and returns a new instance.
        /// </summary>
        public static RgbColor Black => FromHex("000000");
        public static RgbColor Gray => FromHex("808080");
        public static RgbColor WarmGray => FromHex("BAB6B0");
        public static RgbColor LightGray => FromHex("C7C7C7");
        public static RgbColor Red => FromHex("FF0000");
        public static RgbColor Orange => FromHex("FF8000");
        public static RgbColor Yellow => FromHex("FFFF00");

        /// <summary>
        /// The byte casts keep only the low 8 bits: for 0xFF8000, R is 0xFF, G is 0x80 (from
        /// 0xFF80) and B is 0x00.
        /// </summary>
        public byte R => (byte)(rgb >> 16);
        public byte G => (byte)(rgb >> 8);
        public byte B => (byte)rgb;
        public byte Alpha { get; private set; }

        public float RedFraction => R / 255f;
        public float GreenFraction => G / 255f;
        public float BlueFraction => B / 255f;
        public float AlphaFraction => Alpha / 255f;

        /// <summary>
        /// Lowercase and alpha-free: Orange gives "ff8000".
        /// </summary>
        public string HexString
            => $"{R.ToString("x2")}{G.ToString("x2")}{B.ToString("x2")}";

        public static RgbColor FromRgb(byte red, byte green, byte blue, byte alpha = 255)
            => new RgbColor((red << 16) | (green << 8) | blue, alpha);

        /// <summary>
        /// Fractions are truncated, not rounded: 0.5 becomes (byte)127.5 = 127.
        /// </summary>
        public static RgbColor FromRgb(float red, float green, float blue, float alpha = 1f)
            => FromRgb((byte)(red * 255f), (byte)(green * 255f), (byte)(blue * 255f), (byte)(alpha * 255f));

        /// <summary>
        /// The channels of a drawing colour with the given alpha fraction.
        /// </summary>
        public static RgbColor FromColor(NGraphics.Color color, float alpha)
            => FromRgb((float)color.Red, (float)color.Green, (float)color.Blue, alpha);

        /// <summary>
        /// Parsed with NumberStyles.HexNumber, so a "#" or "0x" prefix makes int.Parse throw.
        /// </summary>
        public static RgbColor FromHex(string hex, float alpha = 1f)
           => new RgbColor(int.Parse(hex, System.Globalization.NumberStyles.HexNumber), (byte)(alpha * 255f));

        /// <summary>
        /// The hue wraps to [0,1) and splits into six sectors. Example: hue 0.25, saturation 1,
        /// value 1 gives sector 1.5, i 1, f 0.5, p 0, q 0.5; case 1 gives r (int)(127.5+0.5)=128, g
        /// 255, b 0, so 0x80FF00.
        /// </summary>
        public static RgbColor FromHsv(float hue, float saturation, float value, float alpha = 1f)
        {
            int r = 0, g = 0, b = 0;
            // With no saturation the hue plays no part, and all three channels get the same
            // rounded value.
            if (saturation == 0f)
            {
                // achromatic
                var gray = (int)(value * 255f + 0.5f);
                b = gray;
                g = gray;
                r = gray;
            }
            else
            {
                float sector = (hue - (float)Math.Floor(hue)) * 6f;
                var i = (int)sector;
                float f = sector - (float)Math.Floor(sector);
                float p = value * (1f - saturation);
                float q = value * (1f - (saturation * f));
                float t = value * (1f - (saturation * (1f - f)));
                switch (i)
                {
                    case 0:
                        r = (int)(value * 255f + 0.5f);
                        g = (int)(t * 255f + 0.5f);
                        b = (int)(p * 255f + 0.5f);
                        break;
                    case 1:
                        r = (int)(q * 255f + 0.5f);
                        g = (int)(value * 255f + 0.5f);
                        b = (int)(p * 255f + 0.5f);
                        break;
                    case 2:
                        r = (int)(p * 255f + 0.5f);
                        g = (int)(value * 255f + 0.5f);
                        b = (int)(t * 255f + 0.5f);
                        break;
                    case 3:
                        r = (int)(p * 255f + 0.5f);
                        g = (int)(q * 255f + 0.5f);
                        b = (int)(value * 255f + 0.5f);
                        break;
                    case 4:
                        r = (int)(t * 255f + 0.5f);
                        g = (int)(p * 255f + 0.5f);
                        b = (int)(value * 255f + 0.5f);
                        break;
                    case 5:
                        r = (int)(value * 255f + 0.5f);
                        g = (int)(p * 255f + 0.5f);
                        b = (int)(q * 255f + 0.5f);
                        break;
                }
            }
            // Convert.ToByte throws OverflowException when a channel falls outside 0–255, for
            // example value above 1; alpha is truncated by a plain cast.
            return FromRgb(System.Convert.ToByte(r), System.Convert.ToByte(g), System.Convert.ToByte(b), (byte)(alpha * 255));
        }
    }
}
