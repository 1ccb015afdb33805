/*
 * Provides extension helpers. The Safe helpers treat a null array or list as empty, Shuffle and
 * GetRandomItemIndex draw from Unity's random generator, and To2D, PlayClip and SafeInvoke are
 * short shortcuts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Null-safe collection helpers and small vector and audio shortcuts.
    /// </summary>
    public static class Extensions
    {
        public static int SafeLength<T>(this T[] array)
        {
            return array == null ? 0 : array.Length;
        }

        public static int SafeCount<T>(this List<T> list)
        {
            return list == null ? 0 : list.Count;
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (action == null) return;

            action(arg1, arg2);
        }

        public static void Shuffle<T>(this List<T> list)
        {
            // Each slot i swaps with a random slot in 0..i. Range's int maximum is exclusive,
            // hence i + 1. Lists of 0 or 1 items are left unchanged.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        public static int GetRandomItemIndex<T>(this List<T> list)
        {
            // Returns -1 on an empty list instead of calling Range(0, 0).
            return list.Count == 0 ? -1 : UnityEngine.Random.Range(0, list.Count);
        }

        public static int GetLastItemIndex<T>(this List<T> list)
        {
            // Also returns -1 when the list is empty.
            return list.Count - 1;
        }

        public static Vector3 To2D(this Vector3 vector)
        {
            // Flattens onto the ground plane by zeroing y.
            return new Vector3(vector.x, 0f, vector.z);
        }

        public static void PlayClip(this AudioSource source, AudioClip clip, bool loop)
        {
            source.clip = clip;
            source.loop = loop;
            source.Play();
        }
    }
}
