using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's seeded random source (values, ranges, picking and shuffling); Global creates one,
/// seeded from UnityEngine.Random so runs repeat.
/// </summary>
public class RND
{
    readonly System.Random random;

    public RND() : this(UnityEngine.Random.Range(int.MinValue, int.MaxValue))
    {
    }

    public RND(int seed)
    {
        random = new System.Random(seed);
    }

    // In [0, 1).
    public float Value() => (float)random.NextDouble();

    // In [0, max).
    public int Next(int max) => random.Next(max);

    public float Next(float max) => Value() * max;

    public float Next(float min, float max) => min + Value() * (max - min);

    // A point in the box spanned by the two corners.
    public Vector3 Next(Vector3 min, Vector3 max) => new Vector3(Next(min.x, max.x), Next(min.y, max.y), Next(min.z, max.z));

    public int NextInclusive(int min, int max) => random.Next(min, max + 1);

    public T Element<T>(IList<T> list) => list[random.Next(list.Count)];

    public T Element<T>(IEnumerable<T> items)
    {
        var list = items as IList<T> ?? items.ToList();
        return list[random.Next(list.Count)];
    }

    // Fisher-Yates, in place.
    public void Shuffle<T>(IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}
