/*
 * Builds a 100 by 100 grid of height samples from a caller's function and turns it into a mesh. It
 * has one vertex per grid point at (x, height, z) and two triangles per grid cell. Each vertex
 * normal is the normalised sum of cross products with its four neighbours.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SunburnJitter.Primitives3D
{
    public class TerrainPrimitive : GeometricPrimitive
    {
        public delegate float TerrainFunction(int coordX, int coordZ);

        /// <summary>
        /// Indexed [x, z] with both in 0..99, and public, so callers can read the sampled heights
        /// after construction.
        /// </summary>
        public float[,] heights;

        public TerrainPrimitive(GraphicsDevice device, TerrainFunction function)
        {
            heights = new float[100,100];

            for (int x = 0; x < 100; x++)
                for (int z = 0; z < 100; z++)
                    heights[x, z] = function.Invoke(x, z);

            Vector3[] positions = new Vector3[4];
            for(int x=0;x<100;x++)
                for (int z = 0; z < 100; z++)
                {
                    Vector3 p = new Vector3(x, heights[x, z], z);
                    // At a grid edge the missing neighbour is replaced by the point itself. Every
                    // cross product involving it is then zero, so only the existing neighbours
                    // shape the normal.
                    if(x>0)
                        positions[0] = new Vector3(x-1, heights[x-1,z],z);
                    else
                        positions[0] = p;
                    if (z > 0)
                        positions[1] = new Vector3(x, heights[x, z-1], z - 1);
                    else
                        positions[1] = p;
                    if (x < 99)
                        positions[2] = new Vector3(x + 1, heights[x + 1, z], z);
                    else
                        positions[2] = p;
                    if (z < 99)
                        positions[3] = new Vector3(x, heights[x, z + 1], z + 1);
                    else
                        positions[3] = p;

                    Vector3 normal = Vector3.Zero;
                    normal += Vector3.Cross(positions[1] - p, positions[0] - p);
                    normal += Vector3.Cross(positions[2] - p, positions[1] - p);
                    normal += Vector3.Cross(positions[3] - p, positions[2] - p);
                    normal += Vector3.Cross(positions[0] - p, positions[3] - p);

                    normal.Normalize();
                   
                    // Vertices are added with x outer and z inner, so the grid point (x, z) has
                    // index x * 100 + z. For example, (2, 5) is vertex 205.
                    AddVertex(new Vector3(x, heights[x, z], z), normal);
                }

            // Each cell whose far corner is (x, z) becomes two triangles over its four corners.
            // For x = 1, z = 1 these use vertices 1, 100, 101 and 100, 1, 0.
            for(int x=1;x<100;x++)
                for (int z = 1; z < 100; z++)
                {
                    AddIndex((x - 1) * 100 + z);
                    AddIndex(x * 100 + z - 1);
                    AddIndex(x * 100 + z);
                    AddIndex(x * 100 + z - 1);
                    AddIndex((x - 1) * 100 + z);
                    AddIndex((x - 1) * 100 + (z - 1));
                }

             InitializePrimitive(device);
        }
    }
}
