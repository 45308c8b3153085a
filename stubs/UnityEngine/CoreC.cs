// Stand-in for the Unity engine (UnityEngine): engine members that the gameplay scripts call and the
// other stand-in files lack (Transform is not partial, so they come as extension methods).
namespace UnityEngine
{
    public static class CoreCTransformMembers
    {
        /// <summary>Transform.Rotate(axis, angle): turns the object angle degrees about the axis, in its own space.</summary>
        public static void Rotate(this Transform transform, Vector3 axis, float angle)
        {
            transform.localRotation = transform.localRotation * Quaternion.AngleAxis(angle, axis);
        }
    }
}
