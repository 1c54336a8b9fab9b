// Stand-in for the Unity engine: the screen the host sets, and orthographic cameras over it.
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public class Camera : Behaviour
    {
        [System.NonSerialized] float? m_aspect;

        public float orthographicSize = 5f;
        /// <summary>The part of the screen the camera draws to, in viewport units.</summary>
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        /// <summary>Width over height of the camera's part of the screen, unless set.</summary>
        public float aspect
        {
            get { return m_aspect ?? (Screen.width * rect.width) / (Screen.height * rect.height); }
            set { m_aspect = value; }
        }

        public void ResetAspect() { m_aspect = null; }

        /// <summary>The camera's part of the screen in pixels.</summary>
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Rect pixels = pixelRect;
            return ViewportToWorldPoint(new Vector3((screen.x - pixels.x) / pixels.width, (screen.y - pixels.y) / pixels.height, screen.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Rect pixels = pixelRect;
            Vector3 viewport = WorldToViewportPoint(world);
            return new Vector3(pixels.x + viewport.x * pixels.width, pixels.y + viewport.y * pixels.height, viewport.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 viewport)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (viewport.x - 0.5f) * 2f * orthographicSize * aspect, p.y + (viewport.y - 0.5f) * 2f * orthographicSize, p.z + viewport.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 p = transform.position;
            return new Vector3((world.x - p.x) / (2f * orthographicSize * aspect) + 0.5f, (world.y - p.y) / (2f * orthographicSize) + 0.5f, world.z - p.z);
        }
    }
}
