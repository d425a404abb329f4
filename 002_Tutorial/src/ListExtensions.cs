/*
 * Averages a float projected from count items starting at startIndex; for values 2, 4, 6 with
 * start 1 and count 2, the result is (4 + 6) / 2 = 5.
 */
using System.Collections;
using System;
using System.Collections.Generic;

public static class ListExtensions
{
    public static float Average<T>(this IList<T> lst, int startIndex, int count, Func<T, float> value)
    {
        float sum = 0;

        int lastIndex = startIndex + count;

        for(int i = startIndex; i < lastIndex; i++)
        {
            sum += value(lst[i]);
        }

        // A count of zero gives 0 / 0, which is NaN for floats.
        return sum / count;
    }
}
