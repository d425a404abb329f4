// Stand-in for A* Pathfinding Project's Pathfinding.Int3 and IntRect: integer positions (world units x 1000) and grid rectangles.
using System;
using UnityEngine;

namespace Pathfinding
{
    public struct Int3 : IEquatable<Int3>
    {
        public const float FloatPrecision = 1000f;
        public const float PrecisionFactor = 0.001f;

        public int x;
        public int y;
        public int z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Int3(Vector3 position)
        {
            x = (int)Math.Round(position.x * FloatPrecision);
            y = (int)Math.Round(position.y * FloatPrecision);
            z = (int)Math.Round(position.z * FloatPrecision);
        }

        public float magnitude => (float)Math.Sqrt((double)x * x + (double)y * y + (double)z * z);
        public int costMagnitude => (int)Math.Round(magnitude);

        public static explicit operator Int3(Vector3 position) => new Int3(position);
        public static explicit operator Vector3(Int3 p) => new Vector3(p.x * PrecisionFactor, p.y * PrecisionFactor, p.z * PrecisionFactor);
        public static Int3 operator -(Int3 a, Int3 b) => new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(Int3 a, Int3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Int3 a, Int3 b) => !(a == b);

        public bool Equals(Int3 other) => this == other;
        public override bool Equals(object obj) => obj is Int3 other && this == other;
        public override int GetHashCode() => x * 73856093 ^ y * 19349669 ^ z * 83492791;
        public override string ToString() => $"( {x}, {y}, {z})";
    }

    public struct IntRect
    {
        public int xmin;
        public int ymin;
        public int xmax;
        public int ymax;

        public IntRect(int xmin, int ymin, int xmax, int ymax)
        {
            this.xmin = xmin;
            this.ymin = ymin;
            this.xmax = xmax;
            this.ymax = ymax;
        }

        public int Width => xmax - xmin + 1;
        public int Height => ymax - ymin + 1;
        public int Area => IsValid() ? Width * Height : 0;

        public bool IsValid() => xmin <= xmax && ymin <= ymax;

        public static IntRect Intersection(IntRect a, IntRect b)
        {
            return new IntRect(Math.Max(a.xmin, b.xmin), Math.Max(a.ymin, b.ymin), Math.Min(a.xmax, b.xmax), Math.Min(a.ymax, b.ymax));
        }

        public override string ToString() => $"[x: {xmin}...{xmax}, y: {ymin}...{ymax}]";
    }
}
