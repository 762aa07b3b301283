// Part of the stand-in for the Unity engine: Camera (orthographic screen/world conversions), Screen, Canvas and RectTransformUtility.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Settable and starting at 1920 by 1080, unlike Unity, where width and height are
        /// read-only and give the real window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static bool fullScreen { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> s_cameras = new List<Camera>();
        internal override void OnAttached() => s_cameras.Add(this);

        /// <summary>
        /// When no active camera is tagged MainCamera, this falls back to the first active camera,
        /// unlike Unity, which returns null.
        /// </summary>
        public static Camera main
        {
            get
            {
                s_cameras.RemoveAll(c => c.m_destroyed);
                Camera first = null;
                foreach (var c in s_cameras)
                    if (c.isActiveAndEnabled) { if (c.tag == "MainCamera") return c; first ??= c; }
                return first;
            }
        }

        public float orthographicSize { get; set; } = 5;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>
        /// Always treats the camera as orthographic, whereas Unity also handles perspective
        /// cameras.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float half = pixelHeight / 2f, k = orthographicSize / half;
            var local = new Vector3((p.x - pixelWidth / 2f) * k, (p.y - half) * k, p.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float half = pixelHeight / 2f, k = half / orthographicSize;
            return new Vector3(local.x * k + pixelWidth / 2f, local.y * k + half, local.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
        public Vector3 WorldToViewportPoint(Vector3 w) => ScreenToViewportPoint(WorldToScreenPoint(w));
    }

    // A root canvas covers the screen: its rect is the screen size over scaleFactor and its space is screen pixels.
    public class Canvas : Behaviour
    {
        float m_scale = 1;
        public float scaleFactor { get => m_scale; set { m_scale = value; Layout(); } }
        internal override void OnAttached() => Layout();
        void Layout()
        {
            if (!(transform is RectTransform rt) || rt.parent != null) return;
            rt.anchorMin = rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / m_scale, Screen.height / m_scale);
            rt.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            rt.localScale = new Vector3(m_scale, m_scale, m_scale);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p);
            var r = rect.rect;
            return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
        }
    }
}
