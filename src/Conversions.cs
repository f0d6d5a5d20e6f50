using Jitter.LinearMath;

using Microsoft.Xna.Framework;

namespace SunburnJitter
{
    /// <summary>
    /// Converts between XNA and Jitter types by plain element copies, so rotations and row-vector
    /// transforms agree in both libraries.
    /// </summary>
    public static class Conversions
    {
        public static JVector ToJVector(this Vector3 vector)
        {
            return new JVector(vector.X, vector.Y, vector.Z);
        }

        public static Vector3 ToVector3(this JVector vector)
        {
            return new Vector3(vector.X, vector.Y, vector.Z);
        }

        /// <summary>
        /// Takes the 3x3 rotation part; the translation is dropped.
        /// </summary>
        public static JMatrix ToJitterMatrix(this Matrix matrix)
        {
            return new JMatrix
            {
                M11 = matrix.M11, M12 = matrix.M12, M13 = matrix.M13,
                M21 = matrix.M21, M22 = matrix.M22, M23 = matrix.M23,
                M31 = matrix.M31, M32 = matrix.M32, M33 = matrix.M33
            };
        }

        public static Matrix ToXNAMatrix(this JMatrix matrix)
        {
            return new Matrix(
                matrix.M11, matrix.M12, matrix.M13, 0,
                matrix.M21, matrix.M22, matrix.M23, 0,
                matrix.M31, matrix.M32, matrix.M33, 0,
                0, 0, 0, 1);
        }
    }
}
