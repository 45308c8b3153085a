// Stand-in for the Unity engine (UnityEngine): the engine members that NGUI and the UI scripts need beyond
// the other files: Bounds, RaycastHit, Transform's TransformPoint/InverseTransformPoint by coordinates and
// Camera.pixelRect (the whole screen).
namespace UnityEngine
{
    /// <summary>
    /// Bounds stores a centre and a half-size, and derives min, max and Encapsulate through
    /// SetMinMax; the static class adds coordinate overloads of the Transform point conversions.
    /// </summary>
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return center + extents; } set { SetMinMax(min, value); } }
        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
        public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
        public void Encapsulate(Bounds bounds) { Encapsulate(bounds.min); Encapsulate(bounds.max); }
        public bool Contains(Vector3 p) { Vector3 a = min, b = max; return p.x >= a.x && p.y >= a.y && p.z >= a.z && p.x <= b.x && p.y <= b.y && p.z <= b.z; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class NguiSupport
    {
        public static Vector3 TransformPoint(this Transform t, float x, float y, float z) { return t.TransformPoint(new Vector3(x, y, z)); }
        public static Vector3 InverseTransformPoint(this Transform t, float x, float y, float z) { return t.InverseTransformPoint(new Vector3(x, y, z)); }

        extension(Camera camera)
        {
            public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
        }
    }
}
