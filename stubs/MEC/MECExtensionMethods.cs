// Stand-in for More Effective Coroutines' extension methods on IEnumerator<float> coroutines.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MECExtensionMethods
{
    // Ends the coroutine once the GameObject is destroyed or inactive.
    public static IEnumerator<float> CancelWith(this IEnumerator<float> coroutine, GameObject gameObject)
    {
        while (gameObject && gameObject.activeInHierarchy && coroutine.MoveNext())
            yield return coroutine.Current;
    }

    public static IEnumerator<float> Append(this IEnumerator<float> coroutine, IEnumerator<float> nextCoroutine)
    {
        while (coroutine.MoveNext())
            yield return coroutine.Current;
        if (nextCoroutine == null)
            yield break;
        while (nextCoroutine.MoveNext())
            yield return nextCoroutine.Current;
    }

    public static IEnumerator<float> Append(this IEnumerator<float> coroutine, Action onDone)
    {
        while (coroutine.MoveNext())
            yield return coroutine.Current;
        onDone?.Invoke();
    }
}
