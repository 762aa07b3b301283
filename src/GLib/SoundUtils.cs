/*
 * Converts linear gain to decibels and back with 20·log10, so gain 1 is 0 dB.
 */
namespace GLib
{
	public class SoundUtils
	{
		public static float GainToDecibels(float gain)
		{
			return 20f * (float)System.Math.Log10(gain);
		}

		public static float DecibelsToGain(float db)
		{
			return (float)System.Math.Pow(10.0, 0.05f * db);
		}
	}
}
