// Stand-in for the hyperDENT host framework (Sylenix.Geo geometry types), not this project's code.
using System;

namespace Sylenix.Geo
{
    public class Vector3d
    {
        public Vector3d() { }

        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    public class Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>An affine transformation: a 3x3 matrix M and a translation T.</summary>
    public class Matrix3d
    {
        private readonly double[,] mM = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
        private readonly double[] mT = new double[3];

        public Matrix3d() { }

        public Matrix3d(double[,] m, double[] t)
        {
            mM = (double[,])m.Clone();
            mT = (double[])t.Clone();
        }

        public Matrix3d Inverse()
        {
            double[,] m = mM;
            double det = m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                       - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                       + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
            double[,] inv = new double[3, 3];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                {
                    int r1 = (c + 1) % 3, r2 = (c + 2) % 3, c1 = (r + 1) % 3, c2 = (r + 2) % 3;
                    inv[r, c] = (m[r1, c1] * m[r2, c2] - m[r1, c2] * m[r2, c1]) / det;
                }
            double[] t = new double[3];
            for (int r = 0; r < 3; r++)
                t[r] = -(inv[r, 0] * mT[0] + inv[r, 1] * mT[1] + inv[r, 2] * mT[2]);
            return new Matrix3d(inv, t);
        }

        public static Vector3d operator *(Matrix3d a, Vector3d v)
        {
            double[,] m = a.mM;
            return new Vector3d(m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
                                m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
                                m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }

        public static Point3d operator *(Matrix3d a, Point3d p)
        {
            Vector3d v = a * new Vector3d(p.X, p.Y, p.Z);
            return new Point3d(v.X + a.mT[0], v.Y + a.mT[1], v.Z + a.mT[2]);
        }
    }
}
