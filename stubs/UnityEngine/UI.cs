// Stand-in for the Unity engine (UnityEngine.UI): some scripts import the namespace and use nothing from it.
namespace UnityEngine.UI
{
    internal static class Namespace { }
}
