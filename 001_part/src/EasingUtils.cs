/*
 * Evaluates easing curves for tweening. Each Apply overload takes elapsed time t, start b, total
 * change c and duration d. It clamps t to d, normalizes it to 0..1 and applies the chosen formula,
 * so most curves give b at the start and b+c at the end. InOut variants recurse into the matching
 * In curve for the first half and the matching Out curve for the second. ApplySpeedBased takes a
 * start value and an end value instead, and returns a value shaped between them.
 */
using UnityEngine;
using System;

public static class EasingUtils {
   /// <summary>
   /// t is clamped only from above, so a negative t passes through unchanged. d must be nonzero,
   /// because float division by zero yields infinity or NaN instead of throwing. Example: Linear
   /// with t=3, b=10, c=20, d=2 clamps t to 2, normalizes it to 1 and returns 30.
   /// </summary>
   public static float Apply(this Easing easing, float t, float b, float c, float d){
      t = t > d ? d : t;
      t /= d;

      switch(easing){
         case Easing.Linear:
            return c * t + b;

         case Easing.InQuad:
            return c*t*t + b;
         case Easing.InCubic:
            return c*t*t*t + b;
         case Easing.InQuart:
            return c*t*t*t*t + b;
         case Easing.InQuint:
            return c*t*t*t*t*t + b;
         case Easing.InSine:
            return -c * Mathf.Cos(t * (Mathf.PI/2)) + c + b;
         // At t=0 this yields b + c/1024 rather than exactly b; at t=1 it yields exactly b + c.
         case Easing.InExpo:
            return c * Mathf.Pow( 2, 10 * (t - 1) ) + b;
         case Easing.InCirc:
            return -c * (Mathf.Sqrt(1 - t*t) - 1) + b;

         case Easing.OutQuad:
            return -c *t*(t-2) + b;
         case Easing.OutCubic:
            // The Out curves shift t to t-1, so the polynomial runs from -1 to 0. For OutCubic,
            // t=0 gives (-1)^3+1 = 0, which is b, and t=1 gives b+c.
            t--;
            return c*(t*t*t + 1) + b;
         case Easing.OutQuart:
            t--;
            return -c * (t*t*t*t - 1) + b;
         case Easing.OutQuint:
            t--;
            return c*(t*t*t*t*t + 1) + b;
         case Easing.OutSine:
            return c * Mathf.Sin(t * (Mathf.PI/2)) + b;
         case Easing.OutExpo:
            return c * ( -Mathf.Pow( 2, -10 * t ) + 1 ) + b;
         case Easing.OutCirc:
            t--;
            return c * Mathf.Sqrt(1 - t*t) + b;

         // Each InOut case splits the span in half. The first half calls the In curve with half
         // the change and half the duration. The second half calls the Out curve starting from the
         // midpoint b+c/2. t*d turns the normalized t back into real time. Example: InOutQuad with
         // d=2, b=0, c=1 at normalized t=0.75 becomes OutQuad at time 0.5 of 1 with b=0.5, c=0.5,
         // giving 0.375 + 0.5 = 0.875.
         case Easing.InOutQuad:
            if (t < 0.5f)
               return Apply(Easing.InQuad, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutQuad, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutCubic:
            if (t < 0.5f)
               return Apply(Easing.InCubic, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutCubic, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutQuart:
            if (t < 0.5f)
               return Apply(Easing.InQuart, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutQuart, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutQuint:
            if (t < 0.5f)
               return Apply(Easing.InQuint, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutQuint, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutSine:
            if (t < 0.5f)
               return Apply(Easing.InSine, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutSine, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutExpo:
            if (t < 0.5f)
               return Apply(Easing.InExpo, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutExpo, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutCirc:
            if (t < 0.5f)
               return Apply(Easing.InCirc, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutCirc, (t-0.5f)*d, b+c/2, c/2, d/2);

         // Reached by any Easing value that has no case above.
         default:
            throw new NotImplementedException("This easing is not implemented");
      }
   }

   /// <summary>
   /// Uses the same formulas as the float overload, with start and change as vectors and t as a
   /// scalar, so every component follows the same curve. The InOut cases halve c and offset b
   /// component by component.
   /// </summary>
   public static Vector3 Apply(this Easing easing, float t, Vector3 b, Vector3 c, float d){
      t = t > d ? d : t;
      t /= d;
      switch(easing){
         case Easing.Linear:
            return c * t + b;

         case Easing.InQuad:
            return c*t*t + b;
         case Easing.InCubic:
            return c*t*t*t + b;
         case Easing.InQuart:
            return c*t*t*t*t + b;
         case Easing.InQuint:
            return c*t*t*t*t*t + b;
         case Easing.InSine:
            return -c * Mathf.Cos(t * (Mathf.PI/2)) + c + b;
         case Easing.InExpo:
            return c * Mathf.Pow( 2, 10 * (t - 1) ) + b;
         case Easing.InCirc:
            return -c * (Mathf.Sqrt(1 - t*t) - 1) + b;

         case Easing.OutQuad:
            return -c *t*(t-2) + b;
         case Easing.OutCubic:
            t--;
            return c*(t*t*t + 1) + b;
         case Easing.OutQuart:
            t--;
            return -c * (t*t*t*t - 1) + b;
         case Easing.OutQuint:
            t--;
            return c*(t*t*t*t*t + 1) + b;
         case Easing.OutSine:
            return c * Mathf.Sin(t * (Mathf.PI/2)) + b;
         case Easing.OutExpo:
            return c * ( -Mathf.Pow( 2, -10 * t ) + 1 ) + b;
         case Easing.OutCirc:
            t--;
            return c * Mathf.Sqrt(1 - t*t) + b;

         case Easing.InOutQuad:
            if (t < 0.5f)
               return Apply(Easing.InQuad, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutQuad, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutCubic:
            if (t < 0.5f)
               return Apply(Easing.InCubic, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutCubic, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutQuart:
            if (t < 0.5f)
               return Apply(Easing.InQuart, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutQuart, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutQuint:
            if (t < 0.5f)
               return Apply(Easing.InQuint, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutQuint, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutSine:
            if (t < 0.5f)
               return Apply(Easing.InSine, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutSine, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutExpo:
            if (t < 0.5f)
               return Apply(Easing.InExpo, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutExpo, (t-0.5f)*d, b+c/2, c/2, d/2);
         case Easing.InOutCirc:
            if (t < 0.5f)
               return Apply(Easing.InCirc, t*d, b, c/2, d/2);
            else
               return Apply(Easing.OutCirc, (t-0.5f)*d, b+c/2, c/2, d/2);

         default:
            throw new NotImplementedException("This easing is not implemented");
      }
   }


   // speed based model
   public static float ApplySpeedBased(this Easing easing, float t, float s, float e, float d){
      // Takes start value s and end value e rather than start and change, and derives c = e - s.
      // Linear returns s for every t. Example: InQuad with s=2, e=6, d=4, t=2 normalizes t to 0.5
      // and returns 4*0.5 + 2 = 4.
      t = t > d ? d : t;
      t /= d;
      float c = e - s;
      switch(easing){
         case Easing.Linear:
            return s;

         case Easing.InQuad:
            return c*t + s;
         case Easing.InCubic:
            return c*t*t + s;
         case Easing.InQuart:
            return c*t*t*t + s;
         case Easing.InQuint:
            return c*t*t*t*t + s;
         case Easing.InSine:
            return -c * Mathf.Cos(t * (Mathf.PI/2)) + e;
         case Easing.InExpo:
            return c * Mathf.Pow( 2, 10 * (t - 1) ) + s;

         case Easing.OutQuad:
            return c*t + s;
         case Easing.OutCubic:
            // With t shifted to t-1, OutCubic, OutQuart and OutQuint return s at t=0 and e at t=1.
            // For OutCubic, t=0 gives -c + e = s.
            t--;
            return -c*t*t + e;
         case Easing.OutQuart:
            t--;
            return c * t*t*t + e;
         case Easing.OutQuint:
            t--;
            return -c*t*t*t*t + e;
         case Easing.OutSine:
            return c * Mathf.Sin(t * (Mathf.PI/2)) + s;
         case Easing.OutExpo:
            // At t=0 this gives -c + e = s; at t=1 it ends c/1024 short of e.
            return -c/2 * Mathf.Pow( 2, 1 - 10*t) + e;

         // The InOut cases run the first half from s to the midpoint s+c/2 and the second half
         // from that midpoint to e, each over d/2. InCirc, OutCirc and InOutCirc have no case in
         // this method and reach the default throw.
         case Easing.InOutQuad:
            if (t < 0.5f)
               return ApplySpeedBased(Easing.InQuad, t*d, s, s+c/2, d/2);
            else
               return ApplySpeedBased(Easing.OutQuad, (t-0.5f)*d, s+c/2, e, d/2);
         case Easing.InOutCubic:
            if (t < 0.5f)
               return ApplySpeedBased(Easing.InCubic, t*d, s, s+c/2, d/2);
            else
               return ApplySpeedBased(Easing.OutCubic, (t-0.5f)*d, s+c/2, e, d/2);
         case Easing.InOutQuart:
            if (t < 0.5f)
               return ApplySpeedBased(Easing.InQuart, t*d, s, s+c/2, d/2);
            else
               return ApplySpeedBased(Easing.OutQuart, (t-0.5f)*d, s+c/2, e, d/2);
         case Easing.InOutQuint:
            if (t < 0.5f)
               return ApplySpeedBased(Easing.InQuint, t*d, s, s+c/2, d/2);
            else
               return ApplySpeedBased(Easing.OutQuint, (t-0.5f)*d, s+c/2, e, d/2);
         case Easing.InOutSine:
            if (t < 0.5f)
               return ApplySpeedBased(Easing.InSine, t*d, s, s+c/2, d/2);
            else
               return ApplySpeedBased(Easing.OutSine, (t-0.5f)*d, s+c/2, e, d/2);
         case Easing.InOutExpo:
            if (t < 0.5f)
               return ApplySpeedBased(Easing.InExpo, t*d, s, s+c/2, d/2);
            else
               return ApplySpeedBased(Easing.OutExpo, (t-0.5f)*d, s+c/2, e, d/2);

         default:
            throw new NotImplementedException("This easing is not implemented");
      }
   }


}
