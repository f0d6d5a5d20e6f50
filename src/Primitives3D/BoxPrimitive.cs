using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SunburnJitter.Primitives3D
{
    /// <summary>
    /// A cube of size 1 about the origin, with flat normals per face.
    /// </summary>
    public class BoxPrimitive : GeometricPrimitive
    {
        public BoxPrimitive(GraphicsDevice graphicsDevice)
        {
            Vector3[] normals = { Vector3.Right, Vector3.Left, Vector3.Up, Vector3.Down, Vector3.Backward, Vector3.Forward };

            foreach (Vector3 normal in normals)
            {
                // Two axes across the face; the corners run clockwise seen from outside.
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);

                AddIndex(CurrentVertex + 0);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 0);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 3);

                AddVertex((normal - side1 - side2) / 2, normal);
                AddVertex((normal - side1 + side2) / 2, normal);
                AddVertex((normal + side1 + side2) / 2, normal);
                AddVertex((normal + side1 - side2) / 2, normal);
            }

            InitializePrimitive(graphicsDevice);
        }
    }
}
