// Stand-in for the Unity engine: the Quaternion rotation type (Unity's Z, X, Y Euler order).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public Quaternion normalized
        {
            get
            {
                float length = (float)Math.Sqrt(Dot(this, this));
                if (length < Mathf.Epsilon)
                {
                    return identity;
                }
                return new Quaternion(x / length, y / length, z / length, w / length);
            }
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 unitAxis = axis.normalized;
            if (unitAxis == Vector3.zero)
            {
                return identity;
            }
            float halfAngle = angle * Mathf.Deg2Rad * 0.5f;
            float sine = (float)Math.Sin(halfAngle);
            return new Quaternion(unitAxis.x * sine, unitAxis.y * sine, unitAxis.z * sine, (float)Math.Cos(halfAngle));
        }

        // Rotates z degrees around z, then x degrees around x, then y degrees around y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            if (f == Vector3.zero)
            {
                // A zero forward gives identity without any message, whereas Unity returns
                // identity too but also logs that the look rotation viewing vector is zero.
                return identity;
            }

            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-10f)
            {
                // Up is parallel to forward: pick an up that is not.
                Vector3 fallbackUp = Math.Abs(f.y) < 0.999f ? Vector3.up : (f.y > 0f ? Vector3.back : Vector3.forward);
                r = Vector3.Cross(fallbackUp, f);
            }
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            return FromBasis(r, u, f);
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float sqrLength = Dot(rotation, rotation);
            if (sqrLength < Mathf.Epsilon)
            {
                return identity;
            }
            return new Quaternion(-rotation.x / sqrLength, -rotation.y / sqrLength, -rotation.z / sqrLength, rotation.w / sqrLength);
        }

        // Angle in degrees between two rotations.
        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(Dot(a, b)), 1f);
            return dot > 1f - 1e-6f ? 0f : (float)Math.Acos(dot) * 2f * Mathf.Rad2Deg;
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0f)
            {
                return to;
            }
            return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
        }

        // Spherical interpolation; t is not clamped.
        private static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float cosine = Dot(a, b);
            if (cosine < 0f)
            {
                // Take the short way round.
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                cosine = -cosine;
            }

            float weightA;
            float weightB;
            if (cosine > 0.9995f)
            {
                weightA = 1f - t;
                weightB = t;
            }
            else
            {
                double theta = Math.Acos(cosine);
                double sine = Math.Sin(theta);
                weightA = (float)(Math.Sin((1f - t) * theta) / sine);
                weightB = (float)(Math.Sin(t * theta) / sine);
            }
            return new Quaternion(
                a.x * weightA + b.x * weightB,
                a.y * weightA + b.y * weightB,
                a.z * weightA + b.z * weightB,
                a.w * weightA + b.w * weightB).normalized;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            // v' = v + 2w(q x v) + 2 q x (q x v), with q the vector part.
            Vector3 q = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 t = 2f * Vector3.Cross(q, point);
            return point + rotation.w * t + Vector3.Cross(q, t);
        }

        public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }

        // The rotation whose local right, up and forward axes are the given orthonormal vectors.
        private static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
        {
            float m00 = r.x, m01 = u.x, m02 = f.x;
            float m10 = r.y, m11 = u.y, m12 = f.y;
            float m20 = r.z, m21 = u.z, m22 = f.z;

            float trace = m00 + m11 + m22;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            float s2 = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
            return new Quaternion((m02 + m20) / s2, (m12 + m21) / s2, 0.25f * s2, (m10 - m01) / s2);
        }
    }
}
