using UnityEngine;

public static class MathUtils {

   /// <summary>
   /// Values within float tolerance of the next integer up snap to it, so 2.9999999 floors to 3
   /// rather than 2.
   /// </summary>
   public static float SFloor(float value) {
      float res = Mathf.Ceil(value);
      if(!Mathf.Approximately(value, res)) res = Mathf.Floor(value);
      return res;
   }
   public static int SFloor(int value) {
      return value;
   }

   /// <summary>
   /// Values within float tolerance of the integer below snap to it, so 3.0000001 ceils to 3 rather
   /// than 4.
   /// </summary>
   public static float SCeil(float value) {
      float res = Mathf.Floor(value);
      if(!Mathf.Approximately(value, res)) res = Mathf.Ceil(value);
      return res;
   }
   public static int SCeil(int value) {
      return value;
   }

   /// <summary>
   /// Returns this Vector2 rotated by a provided angle along the z-axis
   /// in a counter-clockwise direction.
   /// By default this method listens angle to be in degrees.
   /// </summary>
   public static Vector2 RotateBy(this Vector2 v, float a, bool bUseRadians = false) {
      if (!bUseRadians) { a *= Mathf.Deg2Rad; }
      // Computed in double to reduce rounding before narrowing back to float. Example: (1, 0)
      // rotated by 90 gives about (0, 1).
      double angle = System.Math.Cos(a);
      double angle2 = System.Math.Sin(a);

      double x = v.x * angle - v.y * angle2;
      double y = v.x * angle2 + v.y * angle;

      return new Vector2((float)x, (float)y);
   }

}
