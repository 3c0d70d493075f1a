// Stand-in for the Unity engine: Matrix4x4.
using System;

namespace UnityEngine
{
    // Fields are named mRowColumn and laid out column by column, as in Unity.
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        // Column-major index: 0..3 is the first column.
        public float this[int index]
        {
            get => index switch
            {
                0 => m00, 1 => m10, 2 => m20, 3 => m30,
                4 => m01, 5 => m11, 6 => m21, 7 => m31,
                8 => m02, 9 => m12, 10 => m22, 11 => m32,
                12 => m03, 13 => m13, 14 => m23, 15 => m33,
                _ => throw new IndexOutOfRangeException("Invalid matrix index!"),
            };
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public void SetRow(int index, Vector4 row)
        {
            this[index, 0] = row.x; this[index, 1] = row.y; this[index, 2] = row.z; this[index, 3] = row.w;
        }

        // Translation * Rotation * Scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
            float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
            float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
            Matrix4x4 m;
            m.m00 = (1f - 2f * (yy + zz)) * s.x; m.m01 = 2f * (xy - wz) * s.y; m.m02 = 2f * (xz + wy) * s.z; m.m03 = pos.x;
            m.m10 = 2f * (xy + wz) * s.x; m.m11 = (1f - 2f * (xx + zz)) * s.y; m.m12 = 2f * (yz - wx) * s.z; m.m13 = pos.y;
            m.m20 = 2f * (xz - wy) * s.x; m.m21 = 2f * (yz + wx) * s.y; m.m22 = (1f - 2f * (xx + yy)) * s.z; m.m23 = pos.z;
            m.m30 = 0f; m.m31 = 0f; m.m32 = 0f; m.m33 = 1f;
            return m;
        }

        // A singular matrix inverts to all zeros, as in Unity.
        public Matrix4x4 inverse
        {
            get
            {
                float a0 = m00 * m11 - m01 * m10, a1 = m00 * m12 - m02 * m10, a2 = m00 * m13 - m03 * m10;
                float a3 = m01 * m12 - m02 * m11, a4 = m01 * m13 - m03 * m11, a5 = m02 * m13 - m03 * m12;
                float b0 = m20 * m31 - m21 * m30, b1 = m20 * m32 - m22 * m30, b2 = m20 * m33 - m23 * m30;
                float b3 = m21 * m32 - m22 * m31, b4 = m21 * m33 - m23 * m31, b5 = m22 * m33 - m23 * m32;
                float det = a0 * b5 - a1 * b4 + a2 * b3 + a3 * b2 - a4 * b1 + a5 * b0;
                if (MathF.Abs(det) < 1e-30f) return default;
                float id = 1f / det;
                Matrix4x4 r;
                r.m00 = (m11 * b5 - m12 * b4 + m13 * b3) * id;
                r.m01 = (-m01 * b5 + m02 * b4 - m03 * b3) * id;
                r.m02 = (m31 * a5 - m32 * a4 + m33 * a3) * id;
                r.m03 = (-m21 * a5 + m22 * a4 - m23 * a3) * id;
                r.m10 = (-m10 * b5 + m12 * b2 - m13 * b1) * id;
                r.m11 = (m00 * b5 - m02 * b2 + m03 * b1) * id;
                r.m12 = (-m30 * a5 + m32 * a2 - m33 * a1) * id;
                r.m13 = (m20 * a5 - m22 * a2 + m23 * a1) * id;
                r.m20 = (m10 * b4 - m11 * b2 + m13 * b0) * id;
                r.m21 = (-m00 * b4 + m01 * b2 - m03 * b0) * id;
                r.m22 = (m30 * a4 - m31 * a2 + m33 * a0) * id;
                r.m23 = (-m20 * a4 + m21 * a2 - m23 * a0) * id;
                r.m30 = (-m10 * b3 + m11 * b1 - m12 * b0) * id;
                r.m31 = (m00 * b3 - m01 * b1 + m02 * b0) * id;
                r.m32 = (-m30 * a3 + m31 * a1 - m32 * a0) * id;
                r.m33 = (m20 * a3 - m21 * a1 + m22 * a0) * id;
                return r;
            }
        }

        // Scale of the upper 3x3, measured in the frame of the rotation it carries.
        public Vector3 lossyScale
        {
            get
            {
                var c0 = new Vector3(m00, m10, m20);
                var c1 = new Vector3(m01, m11, m21);
                var c2 = new Vector3(m02, m12, m22);
                if (c2.sqrMagnitude < 1e-20f || c1.sqrMagnitude < 1e-20f)
                    return new Vector3(c0.magnitude, c1.magnitude, c2.magnitude);
                Quaternion inv = Quaternion.Inverse(Quaternion.LookRotation(c2, c1));
                return new Vector3((inv * c0).x, (inv * c1).y, (inv * c2).z);
            }
        }

        public Vector3 MultiplyPoint(Vector3 p)
        {
            float x = m00 * p.x + m01 * p.y + m02 * p.z + m03;
            float y = m10 * p.x + m11 * p.y + m12 * p.z + m13;
            float z = m20 * p.x + m21 * p.y + m22 * p.z + m23;
            float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
            w = 1f / w;
            return new Vector3(x * w, y * w, z * w);
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 r = default;
            for (int row = 0; row < 4; row++)
                for (int col = 0; col < 4; col++)
                    r[row, col] = a[row, 0] * b[0, col] + a[row, 1] * b[1, col] + a[row, 2] * b[2, col] + a[row, 3] * b[3, col];
            return r;
        }
    }
}
