// Stands in for the physics engine's .NET bindings (agxOSG): rendering helpers. Nothing is drawn.
namespace agxOSG
{
    public enum TextureMode
    {
    }

    /// <summary>Renders bodies in the colours of their colour state; nothing is drawn by the stand-in.</summary>
    public class RigidBodyColorRenderer : agxSDK.EventListener
    {
        public RigidBodyColorRenderer() { }
    }
}
