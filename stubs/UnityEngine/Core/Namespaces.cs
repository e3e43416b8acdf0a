// Stand-in for the Unity engine: namespaces the scripts import without using any of their types.
namespace UnityEngine.SocialPlatforms
{
    /// <summary>Keeps the namespace present.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>Keeps the namespace present.</summary>
    internal static class NamespaceMarker
    {
    }
}
