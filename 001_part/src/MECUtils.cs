/*
 * Schedules an action on MEC coroutines after a number of frames or seconds, either on the static
 * Timing or on a given Timing instance, in the chosen update segment. When a GameObject is passed,
 * the coroutine is wrapped with CancelWith(go), which ties its lifetime to that object. The Delay
 * extension puts frame waits in front of an existing coroutine.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public static class MECUtils {
   /// <summary>
   /// With no frame count given, the action runs after one frame.
   /// </summary>
   public static void Delay(System.Action f, Segment segment = Segment.Update, GameObject go = null) {
      Timing.RunCoroutine(go == null ? _DelayFrames(f) : _DelayFrames(f).CancelWith(go), segment);
   }

   public static void Delay(Timing instance, System.Action f, Segment segment = Segment.Update, GameObject go = null) {
      instance.RunCoroutineOnInstance(go == null ? _DelayFrames(f) : _DelayFrames(f).CancelWith(go), segment);
   }

   public static void Delay(System.Action f, int frames, Segment segment = Segment.Update, GameObject go = null) {
      Timing.RunCoroutine(go == null ? _DelayFrames(f, frames) : _DelayFrames(f, frames).CancelWith(go), segment);
   }

   public static void Delay(Timing instance, System.Action f, int frames, Segment segment = Segment.Update, GameObject go = null) {
      instance.RunCoroutineOnInstance(go == null ? _DelayFrames(f, frames) : _DelayFrames(f, frames).CancelWith(go), segment);
   }

   public static void Delay(System.Action f, float time, Segment segment = Segment.Update, GameObject go = null) {
      Timing.RunCoroutine(go == null ? _DelayTime(f, time) : _DelayTime(f, time).CancelWith(go), segment);
   }

   public static void Delay(Timing instance, System.Action f, float time, Segment segment = Segment.Update, GameObject go = null) {
      // Waits through WaitForSecondsOnInstance, so the delay follows this instance's timing rather
      // than the static one.
      instance.RunCoroutineOnInstance(go == null ? _DelayTime(instance, f, time) : _DelayTime(instance, f, time).CancelWith(go), segment);
   }

   public static IEnumerator<float> Delay(this IEnumerator<float> coroutine, int frames) {
      // float.NegativeInfinity is MEC's one-frame wait. After the frame waits, each value the
      // wrapped coroutine yields is passed on unchanged, so its own waits still apply.
      for (int i = 0; i < frames; ++i) yield return float.NegativeInfinity;
      while (coroutine.MoveNext()) yield return coroutine.Current;
   }

   private static IEnumerator<float> _DelayFrames(System.Action f, int frames = 1) {
      // A frames value of 0 or less skips the loop, and f runs on the coroutine's first step.
      for (int i = 0; i < frames; ++i) yield return float.NegativeInfinity;
      f();
   }

   private static IEnumerator<float> _DelayTime(System.Action f, float time) {
      yield return Timing.WaitForSeconds(time);
      f();
   }

   private static IEnumerator<float> _DelayTime(Timing instance, System.Action f, float time) {
      yield return instance.WaitForSecondsOnInstance(time);
      f();
   }
}
