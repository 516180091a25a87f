// Stand-in for the Unity engine: namespaces that the game names in `using` lines but uses nothing
// from; one empty type of Unity's each, so the namespace exists.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
    }
}

namespace UnityEngine.Animations
{
    public class AnimatorController
    {
    }
}

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : System.Attribute
    {
    }
}
