// Stand-in for UnityEngine's RectTransformUtility (Unity engine, not rebuilt): screen-point hit tests
// on a RectTransform's world rectangle. The screen point is cast through the camera onto the rect's
// plane; with a null camera (Screen Space Overlay canvas) world units are screen pixels.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Vector3 normal = Vector3.Cross(corners[1] - corners[0], corners[3] - corners[0]);
            if (normal.sqrMagnitude < 1e-12f)
            {
                // A rect of zero size: its plane is the one through its position facing the screen.
                normal = Vector3.forward;
            }
            Vector3 origin;
            Vector3 dir;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                dir = Vector3.forward;
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                dir = ray.direction;
            }
            float denom = Vector3.Dot(dir, normal);
            if (Mathf.Abs(denom) < 1e-6f)
            {
                return false;
            }
            float t = Vector3.Dot(rect.position - origin, normal) / denom;
            if (cam != null && t < 0f)
            {
                return false;
            }
            worldPoint = origin + dir * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world))
            {
                return false;
            }
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
            {
                return new Vector2(worldPoint.x, worldPoint.y);
            }
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }
}
