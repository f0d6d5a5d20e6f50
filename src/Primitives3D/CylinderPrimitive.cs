/*
 * Builds a cylinder mesh centred on the origin along the Y axis. The side is a strip of quads
 * between a top ring and a bottom ring, followed by separate top and bottom caps. The defaults
 * (height 1, radius 1, 32 segments) give the unit cylinder that the collision manager scales per
 * body. Fewer than three segments throws.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SunburnJitter.Primitives3D
{
    public class CylinderPrimitive : GeometricPrimitive
    {
        public CylinderPrimitive(GraphicsDevice graphicsDevice) : this(graphicsDevice, 1.0f, 1.0f, 32) { }

        public CylinderPrimitive(GraphicsDevice graphicsDevice, float height, float radius, int tessellation)
        {
            if (tessellation < 3)
                throw new ArgumentOutOfRangeException("tessellation");

            // Halved so the rings sit at +height/2 and -height/2, centring the cylinder on the
            // origin.
            height /= 2;

            for (int i = 0; i < tessellation; i++)
            {
                Vector3 circleVec = GetCircleVector(i, tessellation);
                AddVertex(circleVec * radius + Vector3.Up * height, circleVec);
                AddVertex(circleVec * radius + Vector3.Down * height, circleVec);

                // Side vertices alternate top (2i) and bottom (2i + 1). The modulo wraps the last
                // quad back to the first pair: with 32 segments, i = 31 gives (64) % 64 = 0.
                AddIndex(i * 2);
                AddIndex(i * 2 + 1);
                AddIndex((i * 2 + 2) % (tessellation * 2));

                AddIndex(i * 2 + 1);
                AddIndex((i * 2 + 3) % (tessellation * 2));
                AddIndex((i * 2 + 2) % (tessellation * 2));
            }

            CreateCap(tessellation, height, radius, Vector3.Up);
            CreateCap(tessellation, height, radius, Vector3.Down);
            InitializePrimitive(graphicsDevice);
        }

        /// <summary>
        /// CurrentVertex is read before the cap ring is added, so the fan of tessellation - 2
        /// triangles points at the ring added next. The winding flips for the downward cap so that
        /// each cap faces away from the other.
        /// </summary>
        private void CreateCap(int tessellation, float height, float radius, Vector3 normal)
        {
            // Create cap indices.
            for (int i = 0; i < tessellation - 2; i++)
            {
                if (normal.Y > 0)
                {
                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + (i + 1) % tessellation);
                    AddIndex(CurrentVertex + (i + 2) % tessellation);
                }
                else
                {
                    AddIndex(CurrentVertex);
                    AddIndex(CurrentVertex + (i + 2) % tessellation);
                    AddIndex(CurrentVertex + (i + 1) % tessellation);
                }
            }

            // Create cap vertices.
            for (int i = 0; i < tessellation; i++)
            {
                Vector3 circleVec = GetCircleVector(i, tessellation);
                Vector3 value = circleVec * radius + normal * height;

                AddVertex(value, normal);
            }
        }

        /// <summary>
        /// Unit-circle point in the XZ plane at angle i * 2π / tessellation.
        /// </summary>
        private static Vector3 GetCircleVector(int i, int tessellation)
        {
            float angle = i * MathHelper.TwoPi / tessellation;

            float dx = (float)Math.Cos(angle);
            float dz = (float)Math.Sin(angle);

            return new Vector3(dx, 0, dz);
        }
    }
}
