/*
 * Stores an immutable 8-bit ARGB color and converts it to and from packed integers, hex and
 * decimal text, HLS and HSV. It also blends colors and measures brightness. Every factory ends in
 * the private alpha-first constructor, and the public three-byte constructor and FromRgb fix alpha
 * at 255. Text goes from FromString through TryParse, which picks the hex, rgb(...) or plain
 * comma/space parser by the shape of the string. ToHsv encodes channels with the sRGB curve and
 * HsvToRgb decodes with its inverse, so HSV values from one map back through the other.
 */
using System.Diagnostics;
using System;
using GalrozaOne.Utility;
using System.Linq;

namespace GalrozaOne.Drawing
{
    /// <summary>
    /// The debugger shows each value as its #AARRGGBB string through the private Debug property.
    /// </summary>
    [DebuggerDisplay("{Debug}")]
    public readonly struct RgbColor : IEquatable<RgbColor>
    {
        public readonly byte A;
        public readonly byte R;
        public readonly byte G;
        public readonly byte B;

        private RgbColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public RgbColor(byte r, byte g, byte b) : this(255, r, g, b)
        {
        }

        private string Debug => ToHexString(true);

        public static RgbColor FromRgb(byte r, byte g, byte b) => new RgbColor(255, r, g, b);

        public static RgbColor FromArgb(byte a, byte r, byte g, byte b) => new RgbColor(a, r, g, b);

        public static RgbColor FromArgb(int a, int r, int g, int b) => new RgbColor((byte)a, (byte)r, (byte)g, (byte)b);

        /// <summary>
        /// Unpacks 0xAARRGGBB with the top byte as alpha; each shift plus byte cast keeps 8 bits,
        /// so 0x80FF0000 gives A=128, R=255, G=0, B=0.
        /// </summary>
        public static RgbColor From32(uint value) => FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);

        /// <summary>
        /// The OR forces the top byte to 0xFF, so any 0xRRGGBB becomes opaque: 0x336699 gives
        /// A=255, R=0x33, G=0x66, B=0x99.
        /// </summary>
        public static RgbColor From24(int value) => From32((uint)(value | 0xFF000000));

        public bool Equals(RgbColor c)
            => A == c.A && R == c.R && G == c.G && B == c.B;

        public override bool Equals(object obj)
        {
            if (obj is RgbColor color)
                return Equals(color);
            return false;
        }

        /// <summary>
        /// Packs the four bytes into one int the same way From32 reads them, so distinct colors
        /// never share a hash.
        /// </summary>
        public override int GetHashCode()
             => (A << 24) | (R << 16) | (G << 8) | B;

        public static bool operator ==(RgbColor a, RgbColor b) => a.Equals(b);

        public static bool operator !=(RgbColor a, RgbColor b) => !(a == b);

        /// <summary>
        /// Compares only the color channels and ignores alpha, unlike Equals and ==.
        /// </summary>
        public bool RgbEquals(RgbColor b) => R == b.R && G == b.G && B == b.B;

        /// <summary>
        /// Weights this color by its alpha and the background by 255 minus it: alpha 255 returns
        /// this color unchanged, alpha 0 returns the background, and the result's alpha is mixed
        /// the same way.
        /// </summary>
        public RgbColor Overlay(RgbColor background)
            => this.Blend(A, background, (double)255 - A);

        /// <summary>
        /// bWeight is b's share and this color gets 1 - bWeight; 0 returns this color and 1 returns
        /// b.
        /// </summary>
        public RgbColor Blend(RgbColor b, double bWeight) => Blend(1 - bWeight, b, bWeight);

        /// <summary>
        /// Each color is weighted by its own alpha, so a fully transparent side contributes
        /// nothing; if this alpha is 0 the result is b as-is.
        /// </summary>
        public RgbColor Blend(RgbColor b) => Blend(A, b, b.A);


        /// <summary>
        /// Every channel, alpha included, becomes the weighted mean of the two; the early returns
        /// skip the division whenever either weight is 0.
        /// </summary>
        public RgbColor Blend(double aWeight, RgbColor b, double bWeight)
        {
            if (aWeight == 0)
                return b;
            if (bWeight == 0)
                return this;

            return FromArgb(
                Blend(A, aWeight, b.A, bWeight),
                Blend(R, aWeight, b.R, bWeight),
                Blend(G, aWeight, b.G, bWeight),
                Blend(B, aWeight, b.B, bWeight)
                );
        }

        /// <summary>
        /// The weighted mean is truncated, not rounded: 100 and 201 with equal weights give 150.
        /// </summary>
        private static int Blend(int a, double aWeight, int b, double bWeight) 
            => (int)((a * aWeight + b * bWeight) / (aWeight + bWeight));

        /// <summary>
        /// Perceived brightness on a 0..255 scale; the weights sum to 1, so black gives 0 and white
        /// about 255.
        /// </summary>
        public int Brightness => (int)Math.Sqrt(R * R * .241 + G * G * .691 + B * B * .068);

        /// <summary>
        /// Weighted mean of the channels scaled to 0..1; the weights sum to 1, so white gives 1 and
        /// black 0.
        /// </summary>
        public double GetWindowsBrightness() => .375 * GetScR(R) + .5 * GetScR(G) + .125 * GetScR(B);

        /// <summary>
        /// Compares a luma sum on a 0..255 scale against 186: yellow (255,255,0) scores about 225.9
        /// and gets black, pure blue (0,0,255) about 29.1 and gets white.
        /// </summary>
        public RgbColor GetContrastForeground() => .299 * R + .587 * G + .114 * B > 186 ? KnownColors.Black : KnownColors.White;

        /// <summary>
        /// All three inputs are bytes: h maps 0..255 onto 0..360 degrees, and l and s map onto
        /// 0..1.
        /// </summary>
        public static RgbColor FromHls(byte h, byte l, byte s)
        {
            double r, g, b;
            var l1 = ((double)l) / 255;
            var s1 = ((double)s) / 255;
            var h1 = h * 360d / 255;

            // Chroma is 0 when s is 0 or l is at either end; then x is 0 and every channel equals
            // m, a gray.
            var c = (1 - Math.Abs(2 * l1 - 1)) * s1;
            // hh picks one of six hue sectors; h=255 gives hh=6, which falls to the last branch
            // with x=0 and matches h=0.
            var hh = h1 / 60;

            var x = c * (1 - Math.Abs(hh % 2 - 1));

            if (hh < 1)
            {
                r = c; g = x; b = 0;
            }
            else if (hh < 2)
            {
                r = x; g = c; b = 0;
            }
            else if (hh < 3)
            {
                r = 0; g = c; b = x;
            }
            else if (hh < 4)
            {
                r = 0; g = x; b = c;
            }
            else if (hh < 5)
            {
                r = x; g = 0; b = c;
            }
            else
            {
                r = c; g = 0; b = x;
            }

            // m shifts all channels so that (max + min) / 2 equals l1.
            var m = l1 - c / 2;

            var r1 = r + m;
            var g1 = g + m;
            var b1 = b + m;

            // The byte casts truncate rather than round.
            return RgbColor.FromRgb((byte)(r1 * 255), (byte)(g1 * 255), (byte)(b1 * 255));
        }

        /// <summary>
        /// Returns alpha, saturation and value in 0..1 and hue in degrees from 0 up to 360. Byte
        /// channels are treated as linear and sRGB-encoded before the max/min formulas; pure red
        /// gives H=0, S=1, V=1 and pure blue H=240.
        /// </summary>
        public (double A, double H, double S, double V) ToHsv()
        {
            var aRgb = this;
            var A = GetScR(aRgb.A);
            var R = ScRgbTosRgb(GetScR(aRgb.R));
            var G = ScRgbTosRgb(GetScR(aRgb.G));
            var B = ScRgbTosRgb(GetScR(aRgb.B));

            double min = Math.Min(Math.Min(R, G), B);
            double max = Math.Max(Math.Max(R, G), B);

            double delta = max - min;

            double H;

            // Grays have no defined hue and get 0.
            if (max.IsEqualTo(min))
            {
                H = 0.0;
            }
            else if (max.IsEqualTo(R))
            {
                H = 60.0 * (G - B) / delta;

                // Red-dominant colors with more blue than green get a negative hue here, and
                // adding 360 moves it into range.
                if (G < B)
                {
                    H += 360.0;
                }
            }
            else if (max.IsEqualTo(G))
            {
                H = 60.0 * (B - R) / delta + 120;
            }
            else if (max.IsEqualTo(B))
            {
                H = 60.0 * (R - G) / delta + 240;
            }
            else
            {
                H = 0.0;
            }

            // Black has max 0 and gets saturation 0 instead of a division by zero.
            double S = max.IsEqualTo(0.0) ? 0.0 : 1.0 - (min / max);
            
            double V = max;

            return (A, H, S, V);
        }

        public static RgbColor FromHsv(double alpha, double hue, double saturation, double value)
            => HsvToRgb(alpha, hue, saturation, value);

        private static double GetScR(byte a) => a / 255.0;

        /// <summary>
        /// Clamps to 0..1 before scaling, then truncates: 0.5 gives 127.
        /// </summary>
        private static byte GetRgb(double a)
            => (byte)(Limit(a, 0, 1) * 255.0);

        /// <summary>
        /// Hue is in degrees; a, s and v are expected in 0..1, since GetRgb clamps them. Each
        /// channel is decoded with sRgbToScRgb before scaling. Example: h=120, s=1, v=1 lands in
        /// sector 2 with fraction 0, so P=0 and I=0, giving r=0, g=1, b=0: green, opaque when a is
        /// 1.
        /// </summary>
        public static RgbColor HsvToRgb(double a, double h, double s, double v)
        {
            var r = 0.0;
            var g = 0.0;
            var b = 0.0;

            // Zero saturation gives a gray at level v whatever the hue.
            if (s == 0)
            {
                r = v;
                g = v;
                b = v;
            }
            else
            {
                double I, P, Q, R;
                // Hue sector 0..5; the % 6 wraps h=360 back to sector 0.
                var index = (int)Math.Truncate(h / 60.0) % 6;

                R = (h / 60.0 - Math.Truncate(h / 60.0));

                P = v * (1.0 - s);
                Q = v * (1.0 - R * s);
                I = v * (1.0 - (1.0 - R) * s);

                switch (index)
                {
                case 0:
                    r = v;
                    g = I;
                    b = P;
                    break;

                case 1:
                    r = Q;
                    g = v;
                    b = P;
                    break;

                case 2:
                    r = P;
                    g = v;
                    b = I;
                    break;

                case 3:
                    r = P;
                    g = Q;
                    b = v;
                    break;

                case 4:
                    r = I;
                    g = P;
                    b = v;
                    break;

                case 5:
                    r = v;
                    g = P;
                    b = Q;
                    break;
                }
            }

            return RgbColor.FromArgb(GetRgb(a), GetRgb(sRgbToScRgb(r)),
                GetRgb(sRgbToScRgb(g)), GetRgb(sRgbToScRgb(b)));
        }

        /// <summary>
        /// NaN and negative infinity clamp to min, positive infinity to max.
        /// </summary>
        private static double Limit(double a, double min, double max)
        {
            if (double.IsNaN(a) || a < min || double.IsNegativeInfinity(a))
                return min;
            if (double.IsPositiveInfinity(a) || a > max)
                return max;
            return a;
        }



        /// <summary>
        /// sRGB encoding curve from linear light: a linear segment up to 0.0031308 and a 1/2.4
        /// power above it, with inputs outside 0..1 clamped.
        /// </summary>
        public static double ScRgbTosRgb(double val)
        {
            double res;
            if (val <= 0.0)
            {
                res = 0.0;
            }
            else if (val <= 0.0031308)
            {
                res = (val * 12.92);
            }
            else if (val < 1.0)
            {
                res = (((1.055 * (Math.Pow(val, (1.0 / 2.4)))) - 0.055));
            }
            else
            {
                res = 1.0;
            }

            return res;
        }

        /// <summary>
        /// Inverse of ScRgbTosRgb: decodes an sRGB value back to linear, with the same clamping.
        /// </summary>
        public static double sRgbToScRgb(double val)
        {
            double res;
            if (val <= 0.0)
            {
                res = (0.0);
            }
            else if (val <= (0.04045))
            {
                res = (val / 12.92);
            }
            else if (val < 1.0)
            {
                res = ((Math.Pow((val + 0.055) / 1.055, 2.4)));
            }
            else
            {
                res = (1.0);
            }

            return res;
        }
        
        /// <summary>
        /// Returns null only when TryParse finds no known form; byte.Parse throws on bad numbers in
        /// the plain comma/space form, so "1,2,300" throws instead.
        /// </summary>
        public static RgbColor? FromString(string value)
        {
            var argb = TryParse(value);
            if (argb == null)
                return null;
            return RgbColor.FromArgb(argb.Value.A, argb.Value.R, argb.Value.G, argb.Value.B);
        }

        /// <summary>
        /// An all-hex-digit string takes the hex path first, so "255" is read as the short form
        /// (R=0x22, G=0x55, B=0x55), not as a number. An empty string or a lone "#" also takes that
        /// path and returns null.
        /// </summary>
        public static (byte A, byte R, byte G, byte B)? TryParse(string value)
        {
            if (value == null)
                return null;

            // Only one leading '#' is removed.
            if (value.Length > 0 && value[0] == '#')
                value = value.Substring(1);

            if (IsHexColor(value))
            {
                return ParseHexArgb(value);
            }

            if (IsRgbArgb(value))
            {
                return ParseRgbArgb(value);
            }

            return ParseSimpleArgb(value);
        }

        /// <summary>
        /// Four parts are read as A, R, G, B; three as R, G, B with alpha 255; any other count
        /// gives null. Commas and spaces can be mixed, since empty parts are dropped.
        /// </summary>
        private static (byte A, byte R, byte G, byte B)? ParseSimpleArgb(string a)
        {
            // simple
            var s = a.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Length == 4)
                return (byte.Parse(s[0]), byte.Parse(s[1]), byte.Parse(s[2]), byte.Parse(s[3]));
            if (s.Length == 3)
                return (255, byte.Parse(s[0]), byte.Parse(s[1]), byte.Parse(s[2]));
            return null;
        }

        /// <summary>
        /// Lengths 8 and 6 use two hex digits per channel; lengths 4 and 3 repeat each digit, so
        /// "F80" gives A=255, R=0xFF, G=0x88, B=0x00. Other lengths give null.
        /// </summary>
        private static (byte A, byte R, byte G, byte B)? ParseHexArgb(string a)
        {
            switch (a.Length)
            {
            // argb
            case 8:
                return (byte.Parse(a.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                    byte.Parse(a.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                    byte.Parse(a.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
                    byte.Parse(a.Substring(6, 2), System.Globalization.NumberStyles.HexNumber));
            // rgb
            case 6:
                return (255, byte.Parse(a.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                    byte.Parse(a.Substring(2, 2), System.Globalization.NumberStyles.HexNumber),
                     byte.Parse(a.Substring(4, 2), System.Globalization.NumberStyles.HexNumber));
            // expanded argb
            case 4:
                return ((byte)(byte.Parse(a.Substring(0, 1), System.Globalization.NumberStyles.HexNumber) * 0x11),
                    (byte)(byte.Parse(a.Substring(1, 1), System.Globalization.NumberStyles.HexNumber) * 0x11),
                    (byte)(byte.Parse(a.Substring(2, 1), System.Globalization.NumberStyles.HexNumber) * 0x11),
                    (byte)(byte.Parse(a.Substring(3, 1), System.Globalization.NumberStyles.HexNumber) * 0x11));
            // expanded rgb
            case 3:
                return (255,
                    (byte)(byte.Parse(a.Substring(0, 1), System.Globalization.NumberStyles.HexNumber) * 0x11),
                    (byte)(byte.Parse(a.Substring(1, 1), System.Globalization.NumberStyles.HexNumber) * 0x11),
                    (byte)(byte.Parse(a.Substring(2, 1), System.Globalization.NumberStyles.HexNumber) * 0x11));
            default:
                return null;
            }
        }

        /// <summary>
        /// Reads comma-separated numbers between the first '(' and the first ')'; a part that isn't
        /// a byte becomes 0 instead of failing. Three parts are R, G, B with alpha 255; with four,
        /// the first is alpha, so "rgba(10,20,30,40)" gives A=10, R=20, G=30, B=40.
        /// </summary>
        private static (byte A, byte R, byte G, byte B)? ParseRgbArgb(string a)
        {
            byte[] s;
            var i1 = a.IndexOf('(');
            var i2 = a.IndexOf(')');
            if (i1 < 0 || i2 < 0 || i2 <= i1)
                return null;
            s = a.Substring(i1 + 1, i2 - i1 - 1).Split(',', StringSplitOptions.RemoveEmptyEntries)
                    .Select(i => byte.TryParse(i.Trim(), out var res) ? res : (byte)0).ToArray();
            switch (s.Length)
            {
            case 3:
                return (255, s[0], s[1], s[2]);
            case 4:
                return (s[0], s[1], s[2], s[3]);
            default:
                return null;
            }
        }

        /// <summary>
        /// Uri.IsHexDigit accepts 0-9, a-f and A-F; an empty string counts as hex because All is
        /// true when there are no characters.
        /// </summary>
        private static bool IsHexColor(string a)
        {
            if (a == null)
                return false;
            return a.All(Uri.IsHexDigit);
        }

        /// <summary>
        /// Two uppercase digits per channel: opaque red gives "#FFFF0000", or "#FF0000" without
        /// alpha.
        /// </summary>
        public string ToHexString(bool includeAlpha = true)
        {
            if (includeAlpha)
                return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
            return $"#{R:X2}{G:X2}{B:X2}";
        }

        /// <summary>
        /// The prefix check ignores case, so both "RGBA(...)" and "rgb(...)" match.
        /// </summary>
        private static bool IsRgbArgb(string a)
        {
            return a?.StartsWith("rgb", StringComparison.OrdinalIgnoreCase) ?? false;
        }
    }
}
