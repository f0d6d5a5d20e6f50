/*
 * Builds a drawable mesh from the convex hull of a point cloud. Each hull face gets three vertices
 * of its own carrying the face normal, so shading is flat.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Jitter.LinearMath;

namespace SunburnJitter.Primitives3D
{
    public class ConvexHullPrimitive : GeometricPrimitive
    {
        public JConvexHull ConvexHull = new JConvexHull();

        public ConvexHullPrimitive(GraphicsDevice device, List<JVector> pointCloud)
        {
            ConvexHull.Build(pointCloud);

            int index = 0;

            foreach (var face in ConvexHull.HullFaces)
            {
                // Vertices are added C, B, A, which reverses the hull face's vertex order in the
                // mesh.
                AddVertex(pointCloud[face.VertexC].ToVector3(), face.Normal.ToVector3());
                AddVertex(pointCloud[face.VertexB].ToVector3(), face.Normal.ToVector3());
                AddVertex(pointCloud[face.VertexA].ToVector3(), face.Normal.ToVector3());

                AddIndex(index + 0);
                AddIndex(index + 1);
                AddIndex(index + 2);

                index += 3;
            }
            InitializePrimitive(device);
        }
    }
}
