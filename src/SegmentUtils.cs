// Default

// UnityEngine
using UnityEngine;
using UnityEngine.UI;

/*
        returns true if the segments intersect, otherwise false. In addition, if the
        segments intersect the intersection point is stored in intersection.
*/
public class SegmentUtils
{
      public static bool SegmentIntersects(Vector3 start1, Vector3 end1, Vector3 start, Vector3 end, ref Vector3 intersection)
      {
          // Line 1 as a1*x + b1*y + c1 = 0
          float a1 = end1.y - start1.y;
          float b1 = start1.x - end1.x;
          float c1 = end1.x * start1.y - start1.x * end1.y;

          // Sides of line 1 the second segment's ends lie on
          float r3 = a1 * start.x + b1 * start.y + c1;
          float r4 = a1 * end.x + b1 * end.y + c1;
          if (r3 != 0f && r4 != 0f && same_sign(r3, r4))
          {
              return false;
          }

          // Line 2 as a2*x + b2*y + c2 = 0
          float a2 = end.y - start.y;
          float b2 = start.x - end.x;
          float c2 = end.x * start.y - start.x * end.y;

          // Sides of line 2 the first segment's ends lie on
          float r1 = a2 * start1.x + b2 * start1.y + c2;
          float r2 = a2 * end1.x + b2 * end1.y + c2;
          if (r1 != 0f && r2 != 0f && same_sign(r1, r2))
          {
              return false;
          }

          // Parallel lines
          float denom = a1 * b2 - a2 * b1;
          if (denom == 0f)
          {
              return false;
          }

          float num = b1 * c2 - b2 * c1;
          intersection.y = 0f;
          intersection.x = num / denom;

          num = a2 * c1 - a1 * c2;
          intersection.y = num / denom;

          return true;
      }

      private static bool same_sign(float a, float b)
      {
          return a * b >= 0f;
      }
}
