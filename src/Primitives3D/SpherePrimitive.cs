using Microsoft.Xna.Framework.Graphics;

namespace SunburnJitter.Primitives3D
{
    /// <summary>
    /// A sphere of radius 1: a capsule whose cylinder part has no length.
    /// </summary>
    public class SpherePrimitive : CapsulePrimitive
    {
        public SpherePrimitive(GraphicsDevice graphicsDevice) : base(graphicsDevice, 1.0f, 0.0f, 16) { }
    }
}
