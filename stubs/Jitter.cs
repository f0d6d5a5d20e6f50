// Stand-in for the Jitter physics library, which no registry serves: only the members that
// src/ calls. The world integrates gravity and velocity and detects no collisions.
using System;
using System.Collections.Generic;

namespace Jitter.LinearMath
{
    public struct JVector
    {
        public float X, Y, Z;

        public JVector(float x, float y, float z) { X = x; Y = y; Z = z; }

        /// <summary>Row-vector transform, as XNA does it: result = position * matrix.</summary>
        public static void Transform(ref JVector position, ref JMatrix matrix, out JVector result)
        {
            result = new JVector(
                position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31,
                position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32,
                position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33);
        }

        public static void Add(ref JVector value1, ref JVector value2, out JVector result)
        {
            result = new JVector(value1.X + value2.X, value1.Y + value2.Y, value1.Z + value2.Z);
        }
    }

    public struct JMatrix
    {
        public float M11, M12, M13, M21, M22, M23, M31, M32, M33;

        public static readonly JMatrix Identity = new JMatrix { M11 = 1, M22 = 1, M33 = 1 };

        /// <summary>result = matrix1 * matrix2</summary>
        public static void Multiply(ref JMatrix matrix1, ref JMatrix matrix2, out JMatrix result)
        {
            JMatrix a = matrix1, b = matrix2;
            result = new JMatrix
            {
                M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31,
                M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32,
                M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33,
                M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31,
                M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32,
                M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33,
                M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31,
                M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32,
                M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33
            };
        }
    }

    public class JConvexHull
    {
        public struct Face
        {
            public int VertexA, VertexB, VertexC;
            /// <summary>Unit outward normal; (B - A) x (C - A) points along it.</summary>
            public JVector Normal;
        }

        public List<Face> HullFaces = new List<Face>();

        /// <summary>
        /// Keeps every triangle of points that has all the other points on its inner side: a plain
        /// search over the triples, enough for small clouds.
        /// </summary>
        public void Build(List<JVector> points)
        {
            HullFaces.Clear();
            for (int a = 0; a < points.Count; a++)
                for (int b = a + 1; b < points.Count; b++)
                    for (int c = b + 1; c < points.Count; c++)
                    {
                        JVector p = points[a], ab = Sub(points[b], p), ac = Sub(points[c], p);
                        JVector n = new JVector(ab.Y * ac.Z - ab.Z * ac.Y, ab.Z * ac.X - ab.X * ac.Z, ab.X * ac.Y - ab.Y * ac.X);
                        float length = (float)Math.Sqrt(Dot(n, n));
                        if (length < 1e-6f)
                            continue;
                        n = new JVector(n.X / length, n.Y / length, n.Z / length);

                        bool anyAbove = false, anyBelow = false;
                        foreach (JVector q in points)
                        {
                            float d = Dot(Sub(q, p), n);
                            anyAbove |= d > 1e-5f;
                            anyBelow |= d < -1e-5f;
                        }
                        if (!anyAbove)
                            HullFaces.Add(new Face { VertexA = a, VertexB = b, VertexC = c, Normal = n });
                        if (!anyBelow)
                            HullFaces.Add(new Face { VertexA = a, VertexB = c, VertexC = b, Normal = new JVector(-n.X, -n.Y, -n.Z) });
                    }
        }

        static JVector Sub(JVector a, JVector b) { return new JVector(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        static float Dot(JVector a, JVector b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
    }
}

namespace Jitter.Collision
{
    using Jitter.LinearMath;

    public abstract class CollisionSystem { }

    /// <summary>Taken by the world; the stand-in detects no collisions.</summary>
    public class CollisionSystemSAP : CollisionSystem { }

    public class JOctree
    {
        public struct TriangleVertexIndices
        {
            public int I0, I1, I2;
            public TriangleVertexIndices(int i0, int i1, int i2) { I0 = i0; I1 = i1; I2 = i2; }
        }

        public List<JVector> Positions { get; private set; }
        public List<TriangleVertexIndices> Triangles { get; private set; }

        /// <summary>
        /// The lists are only stored, whereas Jitter's JOctree builds its tree of the triangles
        /// here.
        /// </summary>
        public JOctree(List<JVector> positions, List<TriangleVertexIndices> triangles)
        {
            Positions = positions;
            Triangles = triangles;
        }
    }
}

namespace Jitter.Collision.Shapes
{
    using Jitter.LinearMath;

    /// <summary>
    /// Shapes here only keep their sizes, whereas Jitter's shapes also work out bounding boxes,
    /// mass and inertia.
    /// </summary>
    public abstract class Shape { }

    public class BoxShape : Shape
    {
        public JVector Size { get; private set; }
        public BoxShape(JVector size) { Size = size; }
    }

    public class SphereShape : Shape
    {
        public float Radius { get; private set; }
        public SphereShape(float radius) { Radius = radius; }
    }

    public class CylinderShape : Shape
    {
        public float Height { get; private set; }
        public float Radius { get; private set; }
        public CylinderShape(float height, float radius) { Height = height; Radius = radius; }
    }

    public class CapsuleShape : Shape
    {
        public float Length { get; private set; }
        public float Radius { get; private set; }
        public CapsuleShape(float length, float radius) { Length = length; Radius = radius; }
    }

    public class ConeShape : Shape
    {
        public float Height { get; private set; }
        public float Radius { get; private set; }
        public ConeShape(float height, float radius) { Height = height; Radius = radius; }
    }

    public class CompoundShape : Shape
    {
        public struct TransformedShape
        {
            public Shape Shape;
            public JVector Position;
            public JMatrix Orientation;
            public TransformedShape(Shape shape, JMatrix orientation, JVector position)
            {
                Shape = shape; Orientation = orientation; Position = position;
            }
        }

        public TransformedShape[] Shapes { get; private set; }
        public CompoundShape(TransformedShape[] shapes) { Shapes = shapes; }
    }

    public class TriangleMeshShape : Shape
    {
        public Jitter.Collision.JOctree Octree { get; private set; }
        public TriangleMeshShape(Jitter.Collision.JOctree octree) { Octree = octree; }
    }
}

namespace Jitter.Dynamics
{
    using Jitter.Collision.Shapes;
    using Jitter.LinearMath;

    public class RigidBody
    {
        public Shape Shape { get; set; }
        public JVector Position { get; set; }
        public JMatrix Orientation { get; set; } = JMatrix.Identity;
        public JVector LinearVelocity { get; set; }
        public bool IsStatic { get; set; }
        public object Tag { get; set; }

        /// <summary>
        /// Only the shape is stored, whereas Jitter's RigidBody also takes its mass and inertia
        /// from it.
        /// </summary>
        public RigidBody(Shape shape) { Shape = shape; }
    }
}

namespace Jitter
{
    using Jitter.Collision;
    using Jitter.Dynamics;
    using Jitter.LinearMath;

    public class World
    {
        readonly List<RigidBody> rigidBodies = new List<RigidBody>();

        /// <summary>
        /// Gravity starts at zero here, whereas Jitter's World starts it pointing down.
        /// </summary>
        public JVector Gravity { get; set; }
        public IReadOnlyCollection<RigidBody> RigidBodies { get { return rigidBodies; } }

        /// <summary>
        /// The collision system is ignored, whereas Jitter's World finds contacts through the one
        /// it is given.
        /// </summary>
        public World(CollisionSystem collision) { }

        public void AddBody(RigidBody body) { rigidBodies.Add(body); }

        public void Clear() { rigidBodies.Clear(); }

        /// <summary>
        /// Moves every body that is not static: velocity += Gravity * timestep, then position +=
        /// velocity * timestep. There are no contacts; multithread is taken and not used.
        /// </summary>
        public void Step(float timestep, bool multithread)
        {
            foreach (RigidBody body in rigidBodies)
            {
                if (body.IsStatic)
                    continue;
                JVector v = body.LinearVelocity, p = body.Position;
                v = new JVector(v.X + Gravity.X * timestep, v.Y + Gravity.Y * timestep, v.Z + Gravity.Z * timestep);
                body.LinearVelocity = v;
                // Orientation is never changed, whereas Jitter also turns bodies by their angular
                // velocity.
                body.Position = new JVector(p.X + v.X * timestep, p.Y + v.Y * timestep, p.Z + v.Z * timestep);
            }
        }
    }
}
