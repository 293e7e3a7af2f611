// Stand-in for the Managed DirectX math types of a renderer that draws nothing; the arithmetic is real.
using System;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        internal static Vector3 Subtract(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        internal static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        internal static Vector3 Cross(Vector3 a, Vector3 b) =>
            new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        internal static Vector3 Normalize(Vector3 v)
        {
            float length = (float)Math.Sqrt(Dot(v, v));
            return new Vector3(v.X / length, v.Y / length, v.Z / length);
        }
    }

    /// <summary>
    /// A 4x4 matrix for row vectors: a point (x, y, z, 1) times the matrix gives the transformed
    /// point, so the translation sits in the fourth row (M41, M42, M43).
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        private static Matrix Identity => Scaling(1, 1, 1);

        public static Matrix Scaling(float x, float y, float z) =>
            new Matrix { M11 = x, M22 = y, M33 = z, M44 = 1 };

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x;
            m.M42 = y;
            m.M43 = z;
            return m;
        }

        /// <summary>
        /// The product left * right: a point transformed by it is transformed by left first, then
        /// by right.
        /// </summary>
        public static Matrix Multiply(Matrix left, Matrix right)
        {
            float[,] a = left.ToArray(), b = right.ToArray(), c = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        c[i, j] += a[i, k] * b[k, j];
            return FromArray(c);
        }

        /// <summary>
        /// A left-handed view: the eye moves to the origin, the direction to the target becomes +z
        /// and the up vector lies in the y-z plane.
        /// </summary>
        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 z = Vector3.Normalize(Vector3.Subtract(cameraTarget, cameraPosition));
            Vector3 x = Vector3.Normalize(Vector3.Cross(cameraUpVector, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix
            {
                M11 = x.X, M12 = y.X, M13 = z.X,
                M21 = x.Y, M22 = y.Y, M23 = z.Y,
                M31 = x.Z, M32 = y.Z, M33 = z.Z,
                M41 = -Vector3.Dot(x, cameraPosition), M42 = -Vector3.Dot(y, cameraPosition), M43 = -Vector3.Dot(z, cameraPosition),
                M44 = 1
            };
        }

        /// <summary>
        /// A left-handed orthographic projection: x in -w/2..w/2 and y in -h/2..h/2 map to -1..1,
        /// z in znearPlane..zfarPlane maps to 0..1.
        /// </summary>
        public static Matrix OrthoLH(float width, float height, float znearPlane, float zfarPlane) =>
            new Matrix
            {
                M11 = 2 / width,
                M22 = 2 / height,
                M33 = 1 / (zfarPlane - znearPlane),
                M43 = znearPlane / (znearPlane - zfarPlane),
                M44 = 1
            };

        private float[,] ToArray() => new float[4, 4]
        {
            { M11, M12, M13, M14 }, { M21, M22, M23, M24 }, { M31, M32, M33, M34 }, { M41, M42, M43, M44 }
        };

        private static Matrix FromArray(float[,] c) => new Matrix
        {
            M11 = c[0, 0], M12 = c[0, 1], M13 = c[0, 2], M14 = c[0, 3],
            M21 = c[1, 0], M22 = c[1, 1], M23 = c[1, 2], M24 = c[1, 3],
            M31 = c[2, 0], M32 = c[2, 1], M33 = c[2, 2], M34 = c[2, 3],
            M41 = c[3, 0], M42 = c[3, 1], M43 = c[3, 2], M44 = c[3, 3]
        };
    }
}
