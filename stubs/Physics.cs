// Stand-in for the Unity engine: physics queries and the fixed-step simulation.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        // Colliders closer than this count as touching (Unity's default contact offset).
        private const float ContactOffset = 0.01f;
        // Default material friction, applied against sliding on contacts.
        private const float Friction = 0.6f;
        // Spin decays quickly on bodies that touch something (there is no rolling friction otherwise).
        private const float ContactSpinDamping = 4f;
        // Fast bodies move in sub-steps of at most this length so they do not pass through thin walls.
        private const float MaxSubstepTravel = 0.1f;
        private const int MaxSubsteps = 16;
        // Slack for the sweep, as bodies pushed during a sub-step may move a little.
        private const float SweepMargin = 0.1f;

        private static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);
        private static readonly HashSet<ColliderPair> ignoredPairs = new HashSet<ColliderPair>();
        private static HashSet<ColliderPair> previousTouching = new HashSet<ColliderPair>();

        public static Vector3 gravity { get; set; } = DefaultGravity;

        // Called by Engine.Reset: forgets ignore pairs and contacts, restores gravity.
        internal static void ResetState()
        {
            ignoredPairs.Clear();
            previousTouching.Clear();
            gravity = DefaultGravity;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null)
            {
                return;
            }
            if (ignore)
            {
                ignoredPairs.Add(new ColliderPair(collider1, collider2));
            }
            else
            {
                ignoredPairs.Remove(new ColliderPair(collider1, collider2));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return collider1 != null && collider2 != null && ignoredPairs.Contains(new ColliderPair(collider1, collider2));
        }

        // ---- Queries ----

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        // Colliders the sphere already overlaps at the start are reported at distance 0,
        // with a zero point and the normal against the sweep.
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlap(position, position, radius, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results,
            int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Overlap(position, position, radius, layerMask, queryTriggerInteraction), results);
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results,
            int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Overlap(point0, point1, radius, layerMask, queryTriggerInteraction), results);
        }

        // Hits of a ray (radius 0) or swept sphere, nearest first. A ray ignores colliders it starts inside.
        private static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction query)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float length = direction.magnitude;
            if (length < 1e-9f)
            {
                return hits;
            }
            Vector3 dir = direction / length;

            foreach (Collider collider in ActiveColliders())
            {
                if (!Accepts(collider, layerMask, query))
                {
                    continue;
                }
                PhysicsShape shape = collider.GetWorldShape();
                float startDistance = shape.SignedDistance(origin);
                if (radius <= 0f && startDistance < 0f)
                {
                    continue;
                }
                if (radius > 0f && startDistance <= radius)
                {
                    hits.Add(new RaycastHit { collider = collider, point = Vector3.zero, normal = -dir, distance = 0f });
                    continue;
                }
                if (!shape.Cast(origin, dir, radius, out float distance) || distance > maxDistance)
                {
                    continue;
                }

                Vector3 centre = origin + dir * distance;
                Vector3 point;
                Vector3 normal;
                if (radius > 0f)
                {
                    point = shape.ClosestSurfacePoint(centre, out normal);
                }
                else
                {
                    point = centre;
                    normal = shape.SurfaceNormal(centre);
                }
                hits.Add(new RaycastHit { collider = collider, point = point, normal = normal, distance = distance });
            }

            // Hits come back sorted nearest first, so hits[0] is the nearest hit. Unity documents
            // no order for RaycastAll and the NonAlloc casts, so callers written against Unity
            // should not rely on this sorting.
            hits.Sort((left, right) => left.distance.CompareTo(right.distance));
            return hits;
        }

        // Colliders within radius of the segment point0-point1 (a sphere when both are equal).
        private static List<Collider> Overlap(Vector3 point0, Vector3 point1, float radius, int layerMask,
            QueryTriggerInteraction query)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in ActiveColliders())
            {
                if (Accepts(collider, layerMask, query)
                    && collider.GetWorldShape().SegmentDistance(point0, point1, out _) <= radius)
                {
                    found.Add(collider);
                }
            }
            return found;
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            if (results == null)
            {
                return 0;
            }
            int count = System.Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = found[i];
            }
            return count;
        }

        private static bool Accepts(Collider collider, int layerMask, QueryTriggerInteraction query)
        {
            if ((layerMask & (1 << collider.gameObject.layer)) == 0)
            {
                return false;
            }
            // UseGlobal is handled here like Collide, so triggers are always hit unless Ignore is
            // passed. In Unity, UseGlobal follows Physics.queriesHitTriggers, which is true by
            // default but can be turned off.
            return !(collider.isTrigger && query == QueryTriggerInteraction.Ignore);
        }

        private static List<Collider> ActiveColliders()
        {
            List<Collider> colliders = new List<Collider>();
            foreach (Collider collider in Object.FindObjectsByType<Collider>())
            {
                if (collider != null && collider.enabled && collider.gameObject.activeInHierarchy)
                {
                    colliders.Add(collider);
                }
            }
            return colliders;
        }

        // ---- Simulation ----

        // One fixed step: moves the non-kinematic bodies, resolves their contacts, then sends
        // OnCollisionEnter / OnTriggerEnter for pairs that started touching this step.
        public static void Simulate(float step)
        {
            if (step <= 0f)
            {
                return;
            }

            // Ignore pairs die with their colliders.
            ignoredPairs.RemoveWhere(pair => pair.IsStale);

            List<Collider> colliders = ActiveColliders();
            Rigidbody[] bodies = new Rigidbody[colliders.Count];
            for (int i = 0; i < colliders.Count; i++)
            {
                bodies[i] = colliders[i].attachedRigidbody;
            }

            List<Rigidbody> moving = new List<Rigidbody>();
            float fastest = 0f;
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>())
            {
                if (body == null || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }
                body.ApplyPendingForces(step);
                if (body.IsDynamic)
                {
                    moving.Add(body);
                    fastest = System.MathF.Max(fastest, body.linearVelocity.magnitude);
                }
            }

            // Every moving body is sub-stepped, based on the fastest one. For example, 20 m/s over
            // a 0.02 s step travels 0.4, which gives 4 sub-steps. Unity sub-steps nothing like
            // this: it sweeps a fast body only when that body's collision detection mode asks for
            // continuous detection, and otherwise lets it pass through thin walls.
            int substeps = System.Math.Clamp((int)System.MathF.Ceiling(fastest * step / MaxSubstepTravel), 1, MaxSubsteps);
            float dt = step / substeps;
            HashSet<ColliderPair> touching = new HashSet<ColliderPair>();
            List<(GameObject target, string method, object value)> messages = new List<(GameObject, string, object)>();
            for (int s = 0; s < substeps; s++)
            {
                foreach (Rigidbody body in moving)
                {
                    body.Integrate(dt, gravity);
                }
                ResolveContacts(colliders, bodies, dt, touching, messages);
            }
            previousTouching = touching;

            // Only enter messages are sent, and only after the whole step. Unity also sends
            // OnCollisionStay, OnCollisionExit, OnTriggerStay and OnTriggerExit.
            foreach ((GameObject target, string method, object value) in messages)
            {
                if (target != null)
                {
                    target.SendMessage(method, value);
                }
            }
        }

        private static void ResolveContacts(List<Collider> colliders, Rigidbody[] bodies, float dt,
            HashSet<ColliderPair> touching, List<(GameObject, string, object)> messages)
        {
            // World shapes for this sub-step; a body's shapes are refreshed when it is pushed.
            int count = colliders.Count;
            PhysicsShape[] shapes = new PhysicsShape[count];
            float[] minX = new float[count];
            float[] maxX = new float[count];
            int[] order = new int[count];
            for (int i = 0; i < count; i++)
            {
                shapes[i] = colliders[i].GetWorldShape();
                shapes[i].GetAabb(out Vector3 min, out Vector3 max);
                minX[i] = min.x;
                maxX[i] = max.x;
                order[i] = i;
            }
            System.Array.Sort(order, (left, right) => minX[left].CompareTo(minX[right]));

            // Sweep along x: only pairs whose x ranges meet are looked at.
            for (int oi = 0; oi < count; oi++)
            {
                int i = order[oi];
                Collider a = colliders[i];
                Rigidbody bodyA = bodies[i];
                for (int oj = oi + 1; oj < count; oj++)
                {
                    int j = order[oj];
                    if (minX[j] > maxX[i] + SweepMargin)
                    {
                        break;
                    }
                    Collider b = colliders[j];
                    Rigidbody bodyB = bodies[j];
                    // Static pairs never interact, and colliders of one body do not touch each other.
                    if (ReferenceEquals(bodyA, bodyB))
                    {
                        continue;
                    }
                    bool dynamicA = !(bodyA is null) && bodyA.IsDynamic;
                    bool dynamicB = !(bodyB is null) && bodyB.IsDynamic;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !dynamicA && !dynamicB)
                    {
                        continue;
                    }
                    if (!AabbsNear(shapes[i], shapes[j]))
                    {
                        continue;
                    }
                    // Pairs are not filtered by layer here. Unity also skips pairs whose layers
                    // are set not to collide in its layer collision matrix.
                    ColliderPair pair = new ColliderPair(a, b);
                    if (ignoredPairs.Contains(pair))
                    {
                        continue;
                    }

                    PhysicsShape shapeA = shapes[i];
                    PhysicsShape shapeB = shapes[j];
                    float separation = PhysicsShape.Contact(shapeA, shapeB, out Vector3 normal, out Vector3 point);

                    if (trigger)
                    {
                        if (separation < 0f && touching.Add(pair) && !previousTouching.Contains(pair))
                        {
                            Queue(messages, a, bodyA, "OnTriggerEnter", b);
                            Queue(messages, b, bodyB, "OnTriggerEnter", a);
                        }
                        continue;
                    }

                    if (separation >= ContactOffset)
                    {
                        continue;
                    }
                    bool entered = touching.Add(pair) && !previousTouching.Contains(pair);

                    Vector3 velocityA = dynamicA ? bodyA.linearVelocity : Vector3.zero;
                    Vector3 velocityB = dynamicB ? bodyB.linearVelocity : Vector3.zero;
                    float inverseA = dynamicA ? 1f / bodyA.mass : 0f;
                    float inverseB = dynamicB ? 1f / bodyB.mass : 0f;
                    float inverseSum = inverseA + inverseB;
                    float reducedMass = 1f / inverseSum;

                    // Push the bodies apart (split by inverse mass when both move).
                    if (separation < 0f)
                    {
                        if (dynamicA)
                        {
                            bodyA.transform.position += normal * (-separation * inverseA / inverseSum);
                            RefreshShapes(bodyA, colliders, bodies, shapes);
                        }
                        if (dynamicB)
                        {
                            bodyB.transform.position -= normal * (-separation * inverseB / inverseSum);
                            RefreshShapes(bodyB, colliders, bodies, shapes);
                        }
                    }

                    // Remove the closing speed that would carry them into each other this step (no bounce).
                    float closing = -Vector3.Dot(velocityA - velocityB, normal);
                    float allowed = System.MathF.Max(separation, 0f) / dt;
                    float normalImpulse = System.MathF.Max(0f, closing - allowed) * reducedMass;
                    if (normalImpulse > 0f)
                    {
                        Vector3 newA = velocityA + normal * (normalImpulse * inverseA);
                        Vector3 newB = velocityB - normal * (normalImpulse * inverseB);

                        Vector3 relative = newA - newB;
                        Vector3 sliding = relative - normal * Vector3.Dot(relative, normal);
                        float slip = sliding.magnitude;
                        if (slip > 1e-6f)
                        {
                            // Every contact uses the same friction and no bounce. Unity combines
                            // the friction and bounciness of the two colliders' physic materials.
                            float frictionImpulse = System.MathF.Min(slip * reducedMass, Friction * normalImpulse);
                            Vector3 friction = sliding * (frictionImpulse / slip);
                            newA -= friction * inverseA;
                            newB += friction * inverseB;
                        }

                        if (dynamicA)
                        {
                            bodyA.linearVelocity = newA;
                        }
                        if (dynamicB)
                        {
                            bodyB.linearVelocity = newB;
                        }
                    }

                    // Contacts never apply torque here; they only damp existing spin. For example,
                    // dt 0.02 gives a factor of 1/1.08, about 0.93, per sub-step. In Unity, an
                    // off-centre contact also makes a body turn.
                    float spinDecay = 1f / (1f + dt * ContactSpinDamping);
                    if (dynamicA)
                    {
                        bodyA.angularVelocity *= spinDecay;
                    }
                    if (dynamicB)
                    {
                        bodyB.angularVelocity *= spinDecay;
                    }

                    if (entered)
                    {
                        // Each side hears about the other, with velocities from before the contact.
                        float reported = System.MathF.Max(0f, closing) * reducedMass;
                        Queue(messages, a, bodyA, "OnCollisionEnter", new Collision(b, velocityB - velocityA,
                            normal * reported, new ContactPoint { point = point, normal = normal }));
                        Queue(messages, b, bodyB, "OnCollisionEnter", new Collision(a, velocityA - velocityB,
                            -normal * reported, new ContactPoint { point = point, normal = -normal }));
                    }
                }
            }
        }

        private static void RefreshShapes(Rigidbody body, List<Collider> colliders, Rigidbody[] bodies, PhysicsShape[] shapes)
        {
            for (int k = 0; k < colliders.Count; k++)
            {
                if (ReferenceEquals(bodies[k], body))
                {
                    shapes[k] = colliders[k].GetWorldShape();
                }
            }
        }

        // A message goes to the collider's object and, if different, to its body's object.
        private static void Queue(List<(GameObject, string, object)> messages, Collider collider, Rigidbody body,
            string method, object value)
        {
            GameObject target = collider.gameObject;
            messages.Add((target, method, value));
            if (!(body is null) && !ReferenceEquals(body.gameObject, target))
            {
                messages.Add((body.gameObject, method, value));
            }
        }

        private static bool AabbsNear(in PhysicsShape a, in PhysicsShape b)
        {
            a.GetAabb(out Vector3 minA, out Vector3 maxA);
            b.GetAabb(out Vector3 minB, out Vector3 maxB);
            float m = ContactOffset;
            return minA.x <= maxB.x + m && minB.x <= maxA.x + m
                && minA.y <= maxB.y + m && minB.y <= maxA.y + m
                && minA.z <= maxB.z + m && minB.z <= maxA.z + m;
        }

        // An unordered pair of colliders, compared by reference.
        private readonly struct ColliderPair : System.IEquatable<ColliderPair>
        {
            private readonly Collider first;
            private readonly Collider second;

            public ColliderPair(Collider a, Collider b)
            {
                first = a;
                second = b;
            }

            public bool IsStale => first == null || second == null;

            public bool Equals(ColliderPair other)
            {
                return ReferenceEquals(first, other.first) && ReferenceEquals(second, other.second)
                    || ReferenceEquals(first, other.second) && ReferenceEquals(second, other.first);
            }

            public override bool Equals(object obj) => obj is ColliderPair other && Equals(other);

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(first) ^ RuntimeHelpers.GetHashCode(second);
            }
        }
    }
}
