// Engine stand-in: 4x4 transformation matrix.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Matrix4x4, this stub has only the inverse property and TRS; there is no
    /// identity or zero matrix, indexer, multiplication operator, MultiplyPoint, GetColumn,
    /// transpose or determinant.
    /// </summary>
    [Serializable]
    public struct Matrix4x4
    {
        // Field names are row then column.
        public float m00;
        public float m10;
        public float m20;
        public float m30;
        public float m01;
        public float m11;
        public float m21;
        public float m31;
        public float m02;
        public float m12;
        public float m22;
        public float m32;
        public float m03;
        public float m13;
        public float m23;
        public float m33;

        // A singular matrix gives all zeros.
        public Matrix4x4 inverse
        {
            get
            {
                double[] m = ToRowMajor();
                double[] inv = new double[16];
                inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
                inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
                inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
                inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
                inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
                inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
                inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
                inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
                inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
                inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
                inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
                inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
                inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
                inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
                inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
                inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];
                double determinant = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
                if (Math.Abs(determinant) < 1e-30)
                {
                    return default;
                }
                for (int i = 0; i < 16; i++)
                {
                    inv[i] /= determinant;
                }
                return FromRowMajor(inv);
            }
        }

        // Translation, then rotation, then scale applied to a point: T * R * S.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float length = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            Quaternion r = length > 1e-10f ? new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length) : new Quaternion(0f, 0f, 0f, 1f);
            float xx = r.x * r.x, yy = r.y * r.y, zz = r.z * r.z;
            float xy = r.x * r.y, xz = r.x * r.z, yz = r.y * r.z;
            float wx = r.w * r.x, wy = r.w * r.y, wz = r.w * r.z;
            Matrix4x4 result;
            result.m00 = (1f - 2f * (yy + zz)) * s.x;
            result.m10 = 2f * (xy + wz) * s.x;
            result.m20 = 2f * (xz - wy) * s.x;
            result.m30 = 0f;
            result.m01 = 2f * (xy - wz) * s.y;
            result.m11 = (1f - 2f * (xx + zz)) * s.y;
            result.m21 = 2f * (yz + wx) * s.y;
            result.m31 = 0f;
            result.m02 = 2f * (xz + wy) * s.z;
            result.m12 = 2f * (yz - wx) * s.z;
            result.m22 = (1f - 2f * (xx + yy)) * s.z;
            result.m32 = 0f;
            result.m03 = pos.x;
            result.m13 = pos.y;
            result.m23 = pos.z;
            result.m33 = 1f;
            return result;
        }

        private double[] ToRowMajor()
        {
            return new double[]
            {
                m00, m01, m02, m03,
                m10, m11, m12, m13,
                m20, m21, m22, m23,
                m30, m31, m32, m33,
            };
        }

        private static Matrix4x4 FromRowMajor(double[] m)
        {
            Matrix4x4 result;
            result.m00 = (float)m[0];
            result.m01 = (float)m[1];
            result.m02 = (float)m[2];
            result.m03 = (float)m[3];
            result.m10 = (float)m[4];
            result.m11 = (float)m[5];
            result.m12 = (float)m[6];
            result.m13 = (float)m[7];
            result.m20 = (float)m[8];
            result.m21 = (float)m[9];
            result.m22 = (float)m[10];
            result.m23 = (float)m[11];
            result.m30 = (float)m[12];
            result.m31 = (float)m[13];
            result.m32 = (float)m[14];
            result.m33 = (float)m[15];
            return result;
        }
    }
}
