/*
 * Caches enum conversions per enum type in generic static classes, so each type gets its own
 * dictionaries: string to value for parsing, value to string, and value to lower-case string. Each
 * cache fills lazily the first time a key is asked for and is never cleared. ForEach walks every
 * declared value through one shared enumerator per type. ToVector maps a TextAnchor to a
 * normalized anchor point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class EnumUtils {
   static class InternalEnumUtils <T> {
      /// <summary>
      /// Null or empty input returns default without caching anything. Enum.Parse is case-sensitive
      /// and throws for an unknown name, and in that case nothing is stored.
      /// </summary>
      public static T ToEnum(string str) {
         if (string.IsNullOrEmpty(str)) return default;
         if (!dict.TryGetValue(str, out var val)) {
            dict[str] = val = (T)Enum.Parse(typeof(T), str);
         }
         return val;
      }
      /// <summary>
      /// Every access resets and returns the same enumerator instance, so two ForEach loops over
      /// the same T cannot be nested or interleaved.
      /// </summary>
      public static IEnumerator<T> Enumerator {
         get {
            enumerator.Reset();
            return enumerator;
         }
      }
      private static readonly Dictionary<string, T> dict = new Dictionary<string, T>();
      private static readonly List<T> Values = new List<T>((Enum.GetValues(typeof(T)) as T[]));
      private static readonly IEnumerator<T> enumerator = Values.GetEnumerator();
   }
   public static T ToEnum<T>(this string str) where T : Enum => InternalEnumUtils<T>.ToEnum(str);
   /// <summary>
   /// Parses a list of names separated by c and ORs their numeric values into one mask. Example: "A
   /// | B" with c='|', A=1 and B=4 gives 5. An empty part parses to default, which is 0 and adds
   /// nothing.
   /// </summary>
   public static ulong ToEnum<T>(this string str, char c) where T : Enum, IConvertible {
      var parts = str.Split(c);
      ulong result = 0;
      for (int i = 0; i < parts.Length; i++) {
         result |=  InternalEnumUtils<T>.ToEnum(parts[i].Trim()).ToUInt64(null);
      }
      return result;
   }

   static class InternalStringUtils<T> {
      /// <summary>
      /// value.ToString runs once per distinct value; later calls return the cached string.
      /// </summary>
      public static string ToString(T value) {
         if (!dict.TryGetValue(value, out var val)) {
            dict[value] = val = value.ToString();
         }
         return val;
      }

      private static readonly Dictionary<T, string> dict = new Dictionary<T, string>();
   }

   public static string ToString<T>(this T value) where T : Enum => InternalStringUtils<T>.ToString(value);

   static class InternalLowerCaseStringUtils<T> {
      public static string ToString(T value) {
         if (!dict.TryGetValue(value, out var val)) {
            dict[value] = val = InternalStringUtils<T>.ToString(value).ToLowerInvariant();
         }
         return val;
      }

      private static readonly Dictionary<T, string> dict = new Dictionary<T, string>();
   }
   public static string ToLowerCaseString<T>(this T value) where T : Enum => InternalLowerCaseStringUtils<T>.ToString(value);

   public static void ForEach<T>(Action<T> action) {
      var e = InternalEnumUtils<T>.Enumerator;
      while (e.MoveNext()) {
         action(e.Current);
      }
   }

   /// <summary>
   /// filter.Contains runs once for each declared value, so the cost grows with the number of
   /// values times the filter length. Calls follow declaration order, not filter order.
   /// </summary>
   public static void ForEach<T>(IList<T> filter, Action<T> action) {
      var e = InternalEnumUtils<T>.Enumerator;
      while (e.MoveNext()) {
         if (filter.Contains(e.Current)) action(e.Current);
      }
   }

   private static Vector2 LowerCenter = new Vector2(.5f, 0);
   private static Vector2 MiddleLeft = new Vector2(0, .5f);
   private static Vector2 MiddleRight = new Vector2(1, .5f);
   private static Vector2 UpperCenter = new Vector2(.5f, 1);
   private static Vector2 MiddleCenter = new Vector2(.5f, .5f);

   /// <summary>
   /// Returns the anchor as a fraction of width and height with the origin at the lower left; for
   /// example, MiddleRight gives (1, 0.5). Any value without a case throws.
   /// </summary>
   public static Vector2 ToVector(this TextAnchor alignment) {
      switch (alignment) {
         case TextAnchor.LowerLeft:
            return Vector2.zero;

         case TextAnchor.LowerRight:
            return Vector2.right;

         case TextAnchor.UpperLeft:
            return Vector2.up;

         case TextAnchor.UpperRight:
            return Vector2.one;

         case TextAnchor.LowerCenter:
            return LowerCenter;

         case TextAnchor.MiddleLeft:
            return MiddleLeft;

         case TextAnchor.MiddleRight:
            return MiddleRight;

         case TextAnchor.UpperCenter:
            return UpperCenter;

         case TextAnchor.MiddleCenter:
            return MiddleCenter;

         default:
            throw new Exception("Invalid TextAnchor value");
      }
   }

}
