/*
 * Scalar helpers for blending, clamping, easing curves and RGB/HSV colour conversion.
 * getInterpolatedValue passes an enum choice to one easing curve. The HSV-to-RGB overloads share
 * one six-sector algorithm. ConvertRGBToHSV stores hue, saturation and value in r, g and b, which
 * is the layout the Color overload reads back.
 */
using System;
using UnityEngine;

namespace GLib
{
	public class MathUtils
	{
		/// <summary>
		/// Ratio is not clamped, so values outside 0..1 extrapolate along the same line.
		/// </summary>
		public static float blend(float valueA, float valueB, float ratio)
		{
			return valueA + (valueB - valueA) * ratio;
		}

		/// <summary>
		/// Min is applied before Max, so when min exceeds max the result is always min.
		/// </summary>
		public static float clamp(float value, float min, float max)
		{
			return Math.Max(min, Math.Min(max, value));
		}

		public static int clamp(int value, int min, int max)
		{
			return Math.Max(min, Math.Min(max, value));
		}

		public static float getInterpolatedValue(float value, Interpolation interpolation)
		{
			switch (interpolation)
			{
				case Interpolation.LINEAR:
					return value;
				case Interpolation.SMOOTH_START:
					return smoothStart2(value);
				case Interpolation.SMOOTH_STOP:
					return smoothStop2(value);
				case Interpolation.SMOOTH_STEP:
					return smoothStep2(value);
			}


			// Enum values not matched above fall back to the linear curve.
			return value;
		}

		/// <summary>
		/// Weights smoothStart2 by 1 - t and smoothStop2 by t, which simplifies to 3t² - 2t³; t =
		/// 0.5 gives 0.125 + 0.375 = 0.5.
		/// </summary>
		public static float smoothStep2(float value)
		{
			return (1 - value) * value * value +
			       value * (1 - (1 - value) * (1 - value));
		}

		public static float smoothStep3(float value)
		{
			return (1 - value) * value * value * value +
			       value * (1 - (1 - value) * (1 - value) * (1 - value));
		}

		public static float smoothStart2(float t)
		{
			return t * t;
		}

		public static float smoothStart3(float t)
		{
			return t * t * t;
		}

		public static float smoothStop2(float t)
		{
			return 1 - (1 - t) * (1 - t);
		}

		public static float smoothStop3(float t)
		{
			return 1 - (1 - t) * (1 - t) * (1 - t);
		}

		public static int getHue(int red, int green, int blue)
		{
			float min = Math.Min(Math.Min(red, green), blue);

			float max = Math.Max(Math.Max(red, green), blue);

			float result;

			// Ties favour red, then green; e.g. 255, 0, 128 gives -128 / 255 ≈ -0.50, times 60 is
			// -30, then wrapped to 330.
			if (max == red)
			{
				result = (green - blue) / (max - min);
			}
			else if (max == green)
			{
				result = 2f + (blue - red) / (max - min);
			}
			else
			{
				result = 4f + (red - green) / (max - min);
			}

			result = result * 60f;

			if (result < 0) result = result + 360f;

			return (int)Math.Round(result);
		}

		/// <summary>
		/// Expects hue in x as 0..1, saturation in y and value in z; hue times 6 picks a sector,
		/// e.g. hue 0.5, s 1, v 1 gives h1 3, x 1 and (0, 1, 1).
		/// </summary>
		public static Vector3 ConvertHSVToRGB(Vector3 colorHSV)
		{
			var rgb = new Vector3(0f, 0f, 0f);
			var chroma = colorHSV.y * colorHSV.z;
			var h1 = colorHSV.x * 6.0f;
			var x = chroma * (1 - Math.Abs(h1 % 2 - 1));
			if ((h1 < 1))
			{
				rgb.x = chroma;
				rgb.y = x;
			}
			else if ((h1 < 2))
			{
				rgb.x = x;
				rgb.y = chroma;
			}
			else if ((h1 < 3))
			{
				rgb.y = chroma;
				rgb.z = x;
			}
			else if ((h1 < 4))
			{
				rgb.y = x;
				rgb.z = chroma;
			}
			else if ((h1 < 5))
			{
				rgb.x = x;
				rgb.z = chroma;
			}
			else if ((h1 <= 6))
			{
				rgb.x = chroma;
				rgb.z = x;
			}
			// A hue above 1 matches no sector above, leaving every channel equal to m.
			var m = colorHSV.z - chroma;
			rgb.x += m;
			rgb.y += m;
			rgb.z += m;
			return rgb;
		}

		public static Color ConvertHSVToRGB(Color colorHSV)
		{
			// The three-argument Color constructor sets alpha to 1, so the input alpha is not
			// carried over.
			var rgb = new Color(0, 0, 0);
			var chroma = colorHSV.g * colorHSV.b;
			var h1 = colorHSV.r * 6.0f;
			var x = chroma * (1 - Math.Abs(h1 % 2 - 1));
			if ((h1 < 1))
			{
				rgb.r = chroma;
				rgb.g = x;
			}
			else if ((h1 < 2))
			{
				rgb.r = x;
				rgb.g = chroma;
			}
			else if ((h1 < 3))
			{
				rgb.g = chroma;
				rgb.b = x;
			}
			else if ((h1 < 4))
			{
				rgb.g = x;
				rgb.b = chroma;
			}
			else if ((h1 < 5))
			{
				rgb.r = x;
				rgb.b = chroma;
			}
			else if ((h1 <= 6))
			{
				rgb.r = chroma;
				rgb.b = x;
			}
			var m = colorHSV.b - chroma;
			rgb.r += m;
			rgb.g += m;
			rgb.b += m;
			return rgb;
		}

		public static Color ConvertRGBToHSV(Color colorRGB)
		{
			// Greys, where delta is 0, keep hue and saturation 0 from Color.black.
			Color hsv = Color.black;

			float min = Math.Min(Math.Min(colorRGB.r, colorRGB.g), colorRGB.b);
			float max = Math.Max(Math.Max(colorRGB.r, colorRGB.g), colorRGB.b);

			float delta = max - min;

			if (delta != 0)
			{
				if (colorRGB.r == max)
				{
					hsv.r = (colorRGB.g - colorRGB.b) / delta;
					if (hsv.r < 0)
					{
						hsv.r += 6;
					}
				}
				else
				{
					if (colorRGB.g == max)
					{
						hsv.r = ((colorRGB.b - colorRGB.r) / delta) + 2;
					}
					else
					{
						hsv.r = ((colorRGB.r - colorRGB.g) / delta) + 4;
					}
				}
				// Scales hue from sectors 0..6 to 0..1; e.g. (1, 0.5, 0) gives 0.5 / 6 ≈ 0.083,
				// saturation 1 and value 1.
				hsv.r /= 6;
				hsv.g = delta / max;
			}
			hsv.b = max;
			hsv.a = colorRGB.a;
			return hsv;
		}
	}
}
