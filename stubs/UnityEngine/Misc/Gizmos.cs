// Stand-in for UnityEngine's Gizmos and RenderSettings (Unity engine, not rebuilt): gizmos draw nothing (the
// player has no scene view); RenderSettings hold their values.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance = 0f;
        public static float fogEndDistance = 300f;
    }
}
