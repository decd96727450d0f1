// Stand-in for the Unity engine: world-space collider shapes and the geometry the physics runs on.
using System;

namespace UnityEngine
{
    // A collider in world space: either a rounded segment (sphere when A == B, else capsule)
    // or an oriented box.
    internal struct PhysicsShape
    {
        private const float Epsilon = 1e-6f;

        /// <summary>
        /// Only spheres, capsules and boxes can be represented. Unity also has mesh and terrain
        /// colliders, and no value of this type stands for those.
        /// </summary>
        public bool IsBox;

        // Rounded segment.
        public Vector3 A;
        public Vector3 B;
        public float Radius;

        // Oriented box: centre, unit axes and half extents along them.
        public Vector3 Center;
        public Vector3 AxisX;
        public Vector3 AxisY;
        public Vector3 AxisZ;
        public Vector3 Half;

        public static PhysicsShape Round(Vector3 a, Vector3 b, float radius)
        {
            return new PhysicsShape { A = a, B = b, Radius = radius, Center = (a + b) * 0.5f };
        }

        public static PhysicsShape Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            return new PhysicsShape
            {
                IsBox = true,
                Center = center,
                AxisX = rotation * Vector3.right,
                AxisY = rotation * Vector3.up,
                AxisZ = rotation * Vector3.forward,
                Half = half
            };
        }

        public Bounds GetBounds()
        {
            GetAabb(out Vector3 min, out Vector3 max);
            return new Bounds((min + max) * 0.5f, max - min);
        }

        // World axis-aligned box around the shape.
        public void GetAabb(out Vector3 min, out Vector3 max)
        {
            if (!IsBox)
            {
                Vector3 r = new Vector3(Radius, Radius, Radius);
                min = new Vector3(MathF.Min(A.x, B.x), MathF.Min(A.y, B.y), MathF.Min(A.z, B.z)) - r;
                max = new Vector3(MathF.Max(A.x, B.x), MathF.Max(A.y, B.y), MathF.Max(A.z, B.z)) + r;
                return;
            }

            Vector3 extents = new Vector3(
                Half.x * MathF.Abs(AxisX.x) + Half.y * MathF.Abs(AxisY.x) + Half.z * MathF.Abs(AxisZ.x),
                Half.x * MathF.Abs(AxisX.y) + Half.y * MathF.Abs(AxisY.y) + Half.z * MathF.Abs(AxisZ.y),
                Half.x * MathF.Abs(AxisX.z) + Half.y * MathF.Abs(AxisY.z) + Half.z * MathF.Abs(AxisZ.z));
            min = Center - extents;
            max = Center + extents;
        }

        // Signed distance from p to the surface: negative inside.
        public float SignedDistance(Vector3 p)
        {
            if (!IsBox)
            {
                return (p - ClosestOnSegment(A, B, p)).magnitude - Radius;
            }

            Vector3 q = ToLocal(p);
            float dx = MathF.Abs(q.x) - Half.x;
            float dy = MathF.Abs(q.y) - Half.y;
            float dz = MathF.Abs(q.z) - Half.z;
            float ox = MathF.Max(dx, 0f);
            float oy = MathF.Max(dy, 0f);
            float oz = MathF.Max(dz, 0f);
            float outside = MathF.Sqrt(ox * ox + oy * oy + oz * oz);
            float inside = MathF.Min(MathF.Max(dx, MathF.Max(dy, dz)), 0f);
            return outside + inside;
        }

        // The nearest point on the surface to p (from inside or outside) and the outward normal there.
        public Vector3 ClosestSurfacePoint(Vector3 p, out Vector3 normal)
        {
            if (!IsBox)
            {
                Vector3 core = ClosestOnSegment(A, B, p);
                Vector3 offset = p - core;
                float length = offset.magnitude;
                if (length > Epsilon)
                {
                    normal = offset / length;
                }
                else
                {
                    // On the core itself: any direction across the segment will do.
                    Vector3 axis = B - A;
                    normal = axis.sqrMagnitude > Epsilon ? Perpendicular(axis.normalized) : Vector3.up;
                }
                return core + normal * Radius;
            }

            Vector3 q = ToLocal(p);
            bool outside = MathF.Abs(q.x) > Half.x || MathF.Abs(q.y) > Half.y || MathF.Abs(q.z) > Half.z;
            if (outside)
            {
                Vector3 clamped = new Vector3(
                    Math.Clamp(q.x, -Half.x, Half.x),
                    Math.Clamp(q.y, -Half.y, Half.y),
                    Math.Clamp(q.z, -Half.z, Half.z));
                Vector3 world = ToWorld(clamped);
                Vector3 gap = p - world;
                float gapLength = gap.magnitude;
                normal = gapLength > Epsilon ? gap / gapLength : SurfaceNormal(p);
                return world;
            }

            // Inside: leave through the nearest face.
            float gx = Half.x - MathF.Abs(q.x);
            float gy = Half.y - MathF.Abs(q.y);
            float gz = Half.z - MathF.Abs(q.z);
            if (gx <= gy && gx <= gz)
            {
                float s = q.x < 0f ? -1f : 1f;
                normal = AxisX * s;
                return ToWorld(new Vector3(Half.x * s, q.y, q.z));
            }
            if (gy <= gz)
            {
                float s = q.y < 0f ? -1f : 1f;
                normal = AxisY * s;
                return ToWorld(new Vector3(q.x, Half.y * s, q.z));
            }
            float sz = q.z < 0f ? -1f : 1f;
            normal = AxisZ * sz;
            return ToWorld(new Vector3(q.x, q.y, Half.z * sz));
        }

        // Outward normal at a point on (or very near) the surface.
        public Vector3 SurfaceNormal(Vector3 p)
        {
            if (!IsBox)
            {
                ClosestSurfacePoint(p, out Vector3 roundNormal);
                return roundNormal;
            }

            // The face whose plane the point is nearest to (or furthest outside of).
            Vector3 q = ToLocal(p);
            float gx = MathF.Abs(q.x) - Half.x;
            float gy = MathF.Abs(q.y) - Half.y;
            float gz = MathF.Abs(q.z) - Half.z;
            if (gx >= gy && gx >= gz)
            {
                return q.x < 0f ? -AxisX : AxisX;
            }
            if (gy >= gz)
            {
                return q.y < 0f ? -AxisY : AxisY;
            }
            return q.z < 0f ? -AxisZ : AxisZ;
        }

        // Unity's Collider.ClosestPoint: the point itself when inside.
        public Vector3 ClosestPoint(Vector3 p)
        {
            if (SignedDistance(p) <= 0f)
            {
                return p;
            }
            return ClosestSurfacePoint(p, out _);
        }

        // The point of segment p0-p1 deepest in (or nearest to) the shape, and its signed distance.
        public float SegmentDistance(Vector3 p0, Vector3 p1, out Vector3 nearest)
        {
            if (!IsBox)
            {
                ClosestSegmentSegment(p0, p1, A, B, out nearest, out Vector3 core);
                return (nearest - core).magnitude - Radius;
            }

            // The box's signed distance is convex along a line, so a ternary search finds its minimum.
            float lo = 0f;
            float hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f;
                float m2 = hi - (hi - lo) / 3f;
                if (SignedDistance(p0 + (p1 - p0) * m1) <= SignedDistance(p0 + (p1 - p0) * m2))
                {
                    hi = m2;
                }
                else
                {
                    lo = m1;
                }
            }
            nearest = p0 + (p1 - p0) * ((lo + hi) * 0.5f);
            return SignedDistance(nearest);
        }

        // First distance along the unit direction at which a sphere of the given radius (0: a ray)
        // starting outside the shape touches it.
        public bool Cast(Vector3 origin, Vector3 direction, float radius, out float distance)
        {
            if (!IsBox)
            {
                return RayCapsule(origin, direction, A, B, Radius + radius, out distance);
            }
            if (radius <= 0f)
            {
                return RayBox(origin, direction, Half, out distance);
            }

            // The box grown by a sphere is the union of the box grown along each axis
            // and capsules along its twelve edges.
            distance = float.PositiveInfinity;
            bool hit = false;
            for (int axis = 0; axis < 3; axis++)
            {
                Vector3 grown = Half + Component(axis) * radius;
                if (RayBox(origin, direction, grown, out float t) && t < distance)
                {
                    distance = t;
                    hit = true;
                }
            }
            Vector3[] axes = { AxisX * Half.x, AxisY * Half.y, AxisZ * Half.z };
            for (int axis = 0; axis < 3; axis++)
            {
                Vector3 along = axes[axis];
                Vector3 u = axes[(axis + 1) % 3];
                Vector3 v = axes[(axis + 2) % 3];
                for (int corner = 0; corner < 4; corner++)
                {
                    Vector3 mid = Center + u * ((corner & 1) == 0 ? -1f : 1f) + v * ((corner & 2) == 0 ? -1f : 1f);
                    if (RayCapsule(origin, direction, mid - along, mid + along, radius, out float t) && t < distance)
                    {
                        distance = t;
                        hit = true;
                    }
                }
            }
            return hit;
        }

        // Contact between two shapes: signed separation (negative = penetration), the normal
        // pointing from b toward a, and a contact point between the surfaces.
        public static float Contact(in PhysicsShape a, in PhysicsShape b, out Vector3 normal, out Vector3 point)
        {
            if (!a.IsBox && !b.IsBox)
            {
                ClosestSegmentSegment(a.A, a.B, b.A, b.B, out Vector3 pa, out Vector3 pb);
                Vector3 offset = pa - pb;
                float length = offset.magnitude;
                if (length > Epsilon)
                {
                    normal = offset / length;
                }
                else
                {
                    Vector3 centres = a.Center - b.Center;
                    normal = centres.sqrMagnitude > Epsilon ? centres.normalized : Vector3.up;
                }
                point = ((pa - normal * a.Radius) + (pb + normal * b.Radius)) * 0.5f;
                return length - a.Radius - b.Radius;
            }
            if (!a.IsBox)
            {
                return RoundBox(a, b, out normal, out point);
            }
            if (!b.IsBox)
            {
                float separation = RoundBox(b, a, out Vector3 reversed, out point);
                normal = -reversed;
                return separation;
            }
            return BoxBox(a, b, out normal, out point);
        }

        private static float RoundBox(in PhysicsShape round, in PhysicsShape box, out Vector3 normal, out Vector3 point)
        {
            float distance = box.SegmentDistance(round.A, round.B, out Vector3 core);
            Vector3 surface = box.ClosestSurfacePoint(core, out normal);
            point = (surface + (core - normal * round.Radius)) * 0.5f;
            return distance - round.Radius;
        }

        // Separating axis test over the face axes and edge cross products.
        private static float BoxBox(in PhysicsShape a, in PhysicsShape b, out Vector3 normal, out Vector3 point)
        {
            PhysicsShape boxA = a;
            PhysicsShape boxB = b;
            Vector3[] axesA = { a.AxisX, a.AxisY, a.AxisZ };
            Vector3[] axesB = { b.AxisX, b.AxisY, b.AxisZ };
            Vector3 between = a.Center - b.Center;

            float best = float.NegativeInfinity;
            Vector3 bestAxis = Vector3.up;
            void Test(Vector3 axis, float bias)
            {
                float lengthSq = axis.sqrMagnitude;
                if (lengthSq < 1e-8f)
                {
                    return;
                }
                axis /= MathF.Sqrt(lengthSq);
                float separation = MathF.Abs(Vector3.Dot(between, axis)) - boxA.Project(axis) - boxB.Project(axis);
                // Edge axes get a small bias so that face contacts win ties (steadier resting).
                if (separation * bias > best)
                {
                    best = separation * bias;
                    bestAxis = Vector3.Dot(between, axis) < 0f ? -axis : axis;
                }
            }

            for (int i = 0; i < 3; i++)
            {
                Test(axesA[i], 1f);
                Test(axesB[i], 1f);
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Test(Vector3.Cross(axesA[i], axesB[j]), 1.05f);
                }
            }

            normal = bestAxis;
            Vector3 onB = b.ClosestSurfacePoint(a.Center, out _);
            Vector3 onA = a.ClosestSurfacePoint(b.Center, out _);
            // Each pair reports a single contact point, midway between the two surfaces. A Unity
            // collision can carry several contact points spread across the touching area.
            point = (onA + onB) * 0.5f;
            return best;
        }

        // Half the box's extent along a unit axis.
        private float Project(Vector3 axis)
        {
            return Half.x * MathF.Abs(Vector3.Dot(AxisX, axis))
                + Half.y * MathF.Abs(Vector3.Dot(AxisY, axis))
                + Half.z * MathF.Abs(Vector3.Dot(AxisZ, axis));
        }

        private Vector3 ToLocal(Vector3 p)
        {
            Vector3 d = p - Center;
            return new Vector3(Vector3.Dot(d, AxisX), Vector3.Dot(d, AxisY), Vector3.Dot(d, AxisZ));
        }

        private Vector3 ToWorld(Vector3 local)
        {
            return Center + AxisX * local.x + AxisY * local.y + AxisZ * local.z;
        }

        private static Vector3 Component(int axis)
        {
            return axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
        }

        // Slab test against this box's frame with the given half extents.
        private bool RayBox(Vector3 origin, Vector3 direction, Vector3 half, out float distance)
        {
            Vector3 o = ToLocal(origin);
            Vector3 d = new Vector3(Vector3.Dot(direction, AxisX), Vector3.Dot(direction, AxisY), Vector3.Dot(direction, AxisZ));
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float oi = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float di = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float hi = axis == 0 ? half.x : axis == 1 ? half.y : half.z;
                if (MathF.Abs(di) < 1e-9f)
                {
                    if (MathF.Abs(oi) > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-hi - oi) / di;
                float t2 = (hi - oi) / di;
                enter = MathF.Max(enter, MathF.Min(t1, t2));
                exit = MathF.Min(exit, MathF.Max(t1, t2));
                if (enter > exit)
                {
                    return false;
                }
            }
            if (exit < 0f)
            {
                return false;
            }
            distance = MathF.Max(enter, 0f);
            return true;
        }

        private static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius, out float distance)
        {
            Vector3 oc = origin - center;
            float b = Vector3.Dot(oc, direction);
            float c = Vector3.Dot(oc, oc) - radius * radius;
            float h = b * b - c;
            distance = 0f;
            if (h < 0f)
            {
                return false;
            }
            float t = -b - MathF.Sqrt(h);
            if (t < 0f)
            {
                // Behind the origin, or the origin is inside.
                if (c > 0f)
                {
                    return false;
                }
                t = 0f;
            }
            distance = t;
            return true;
        }

        // A capsule is the union of its two end spheres and the cylinder between them.
        private static bool RayCapsule(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, float radius, out float distance)
        {
            bool hit = false;
            distance = float.PositiveInfinity;
            if (RaySphere(origin, direction, a, radius, out float t))
            {
                distance = t;
                hit = true;
            }
            if ((b - a).sqrMagnitude > Epsilon && RaySphere(origin, direction, b, radius, out t) && t < distance)
            {
                distance = t;
                hit = true;
            }

            Vector3 ba = b - a;
            Vector3 oa = origin - a;
            float baba = Vector3.Dot(ba, ba);
            float bard = Vector3.Dot(ba, direction);
            float baoa = Vector3.Dot(ba, oa);
            float k2 = baba - bard * bard;
            if (baba > Epsilon && k2 > 1e-9f)
            {
                float k1 = baba * Vector3.Dot(oa, direction) - baoa * bard;
                float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - radius * radius * baba;
                float h = k1 * k1 - k2 * k0;
                if (h >= 0f)
                {
                    float tc = (-k1 - MathF.Sqrt(h)) / k2;
                    float y = baoa + tc * bard;
                    if (tc >= 0f && y >= 0f && y <= baba && tc < distance)
                    {
                        distance = tc;
                        hit = true;
                    }
                }
            }
            return hit;
        }

        private static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSq = Vector3.Dot(ab, ab);
            if (lengthSq < Epsilon)
            {
                return a;
            }
            float t = Math.Clamp(Vector3.Dot(p - a, ab) / lengthSq, 0f, 1f);
            return a + ab * t;
        }

        // Closest points between segments p1-q1 and p2-q2 (Ericson, Real-Time Collision Detection 5.1.9).
        private static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = Vector3.Dot(d1, d1);
            float e = Vector3.Dot(d2, d2);
            float f = Vector3.Dot(d2, r);
            float s;
            float t;
            if (a <= Epsilon && e <= Epsilon)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a <= Epsilon)
            {
                s = 0f;
                t = Math.Clamp(f / e, 0f, 1f);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= Epsilon)
                {
                    t = 0f;
                    s = Math.Clamp(-c / a, 0f, 1f);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > Epsilon ? Math.Clamp((b * f - c * e) / denom, 0f, 1f) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Math.Clamp(-c / a, 0f, 1f);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Math.Clamp((b - c) / a, 0f, 1f);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        private static Vector3 Perpendicular(Vector3 axis)
        {
            Vector3 other = MathF.Abs(axis.y) < 0.9f ? Vector3.up : Vector3.right;
            return Vector3.Cross(axis, other).normalized;
        }
    }
}
