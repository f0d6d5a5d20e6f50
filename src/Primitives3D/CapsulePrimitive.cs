using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SunburnJitter.Primitives3D
{
    /// <summary>
    /// A cylinder part along Y with a half sphere on each end. The defaults are radius 0.5 and
    /// length 1, which matches the Radius * 2 and Length scaling used in debug draw.
    /// </summary>
    public class CapsulePrimitive : GeometricPrimitive
    {
        public CapsulePrimitive(GraphicsDevice graphicsDevice) : this(graphicsDevice, 0.5f, 1.0f, 16) { }

        public CapsulePrimitive(GraphicsDevice graphicsDevice, float radius, float length, int tessellation)
        {
            // Rings run from the bottom pole to the top pole. The equator comes twice, once for
            // each half sphere, so the band between those two rings is the cylinder part.
            int halfRings = tessellation / 2;

            for (int ring = 0; ring <= 2 * halfRings + 1; ring++)
            {
                bool top = ring > halfRings;
                float latitude = -MathHelper.PiOver2 + MathHelper.Pi * (top ? ring - 1 : ring) / (2 * halfRings);
                Vector3 center = (top ? Vector3.Up : Vector3.Down) * length / 2;

                for (int i = 0; i < tessellation; i++)
                {
                    float longitude = i * MathHelper.TwoPi / tessellation;
                    Vector3 normal = new Vector3(
                        (float)(Math.Cos(latitude) * Math.Cos(longitude)),
                        (float)Math.Sin(latitude),
                        (float)(Math.Cos(latitude) * Math.Sin(longitude)));

                    AddVertex(center + normal * radius, normal);

                    if (ring == 0)
                        continue;

                    // The quad between this ring and the one below, with the cylinder's winding.
                    int above = ring * tessellation + i;
                    int aboveNext = ring * tessellation + (i + 1) % tessellation;
                    int below = above - tessellation;
                    int belowNext = aboveNext - tessellation;

                    AddIndex(above);
                    AddIndex(below);
                    AddIndex(aboveNext);

                    AddIndex(below);
                    AddIndex(belowNext);
                    AddIndex(aboveNext);
                }
            }

            InitializePrimitive(graphicsDevice);
        }
    }
}
