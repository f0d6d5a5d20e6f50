/*
 * Builds a triangle mesh for a cone lying along the Y axis, with the apex two thirds of the height
 * above the origin and the base ring one third below it. The side is a fan of triangles from the
 * apex over a ring of vertices whose normals point straight outward. A separate ring of
 * downward-facing vertices forms the flat base cap. The defaults (height 1, radius 1, 32 segments)
 * give the unit cone that the collision manager scales per body.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SunburnJitter.Primitives3D
{
    public class ConePrimitive : GeometricPrimitive
    {
        public ConePrimitive(GraphicsDevice graphicsDevice) : this(graphicsDevice, 1, 1, 32) { }

        public ConePrimitive(GraphicsDevice graphicsDevice, float height, float radius, int tessellation)
        {
            AddVertex(Vector3.Up * 2.0f / 3.0f * height, Vector3.Up);

            for (int i = 0; i < tessellation; i++)
            {

                Vector3 circleVec = GetCircleVector(i, tessellation);

                AddVertex(circleVec * radius + 1.0f / 3.0f * height * Vector3.Down, circleVec);

                AddIndex(0);
                AddIndex(i);
                AddIndex(i + 1);
            }

            AddIndex(0);
            AddIndex(tessellation);
            AddIndex(1);


            // The cap ring sits at the same depth as the side ring. It gets its own vertices
            // because those need a downward normal, not the outward side normals.
            CreateCap(tessellation, 1.0f / 3.0f * height, radius, Vector3.Down);

            InitializePrimitive(graphicsDevice);
        }

        private void CreateCap(int tessellation, float height, float radius, Vector3 normal)
        {
            // Create cap indices.
            for (int i = 0; i < tessellation - 2; i++)
            {
                // The winding is reversed for a downward cap so that it faces the opposite way
                // from an upward one.
                if (normal.Y > 0)
                {
                    // CurrentVertex is read before this cap's vertices are added below, so these
                    // indices point at the ring that is about to be added. The cap is a fan of
                    // tessellation - 2 triangles from its first ring vertex.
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
        /// Returns a point on the unit circle in the XZ plane. With tessellation 32, i = 8 gives an
        /// angle of 90 degrees, which is (0, 0, 1).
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
