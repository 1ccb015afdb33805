using System;
using UnityEngine;

namespace Game.Gameplay
{
    /// <summary>
    /// A set of clips of which one is played at random.
    /// </summary>
    [Serializable]
    public class SoundData
    {
        public AudioClip[] Clips;

        public AudioClip GetRandomClip()
        {
            if (Clips.SafeLength() == 0) return null;

            return Clips[UnityEngine.Random.Range(0, Clips.Length)];
        }
    }

    [Serializable]
    public class FloatRange
    {
        public float Min;
        public float Max;

        public float GetValue()
        {
            return UnityEngine.Random.Range(Min, Max);
        }

        public bool IsInRange(float value)
        {
            return value >= Min && value <= Max;
        }
    }

    [Serializable]
    public class IntRange
    {
        public int Min;
        public int Max;

        /// <summary>
        /// Both ends are included.
        /// </summary>
        public int GetValue()
        {
            return UnityEngine.Random.Range(Min, Max + 1);
        }
    }

    /// <summary>
    /// One row of a volume table: up to Progress, the volume is Volume times the maximum.
    /// </summary>
    [Serializable]
    public class VolumeData
    {
        public float Progress;
        [Range(0f, 1f)]
        public float Volume;

        /// <summary>
        /// Rows are read in order; past the last row its volume holds, and no rows keep the
        /// maximum.
        /// </summary>
        public static float GetVolume(float progress, float max, VolumeData[] rows)
        {
            if (rows.SafeLength() == 0) return max;

            foreach (var row in rows)
            {
                if (progress <= row.Progress) return row.Volume * max;
            }

            return rows[rows.Length - 1].Volume * max;
        }
    }
}
