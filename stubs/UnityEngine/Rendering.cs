// Stand-in for the Unity engine: the shadow casting setting of a Renderer.
namespace UnityEngine.Rendering;

public enum ShadowCastingMode
{
    Off,
    On,
    TwoSided,
    ShadowsOnly
}
