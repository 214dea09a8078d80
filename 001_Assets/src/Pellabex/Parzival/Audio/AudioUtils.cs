using System;
using UnityEngine;

namespace Pellabex.Parzival.Audio
{
	public static class AudioUtils
	{
		/// <summary>
		/// Number of semitones are turned into pitch multiplier to use with AudioSource.pitch
		/// Negative values are possible
		/// </summary>
		public static float SemitonesToPitch(int semitones){
			// 1.05946 is about one semitone's frequency ratio, so 12 gives about 2.0 (an octave
			// up) and -12 about 0.5.
			return (float)global::System.Math.Pow (1.05946, semitones);
		}

		/// <summary>
		/// Convert volume into decibels - 0 volume gives -144 dB
		/// </summary>
		public static float LinearToDecibel(float linear)
		{
			// Log10 of zero is negative infinity, so near-zero input is clamped to -144 dB.
			return (!Mathf.Approximately(linear, 0.0f)) ? 20 * Mathf.Log10(linear) : -144f;
		}
 
		/// <summary>
		/// Convert decibels into volume
		/// </summary>
		public static float DecibelToLinear(float decibel)
		{
			// -144 dB maps back to about 6e-8, not exactly 0.
			return Mathf.Pow(10f, decibel / 20f);
		}
	}
}
