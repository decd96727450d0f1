// Stand-in for the Unity engine: physics value types (RaycastHit, Collision, ContactPoint) and enums.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum QueryTriggerInteraction
    {
        // Follows the global setting, which hits triggers as Unity's default does.
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }

        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }

        // Points from the other collider toward the one receiving the Collision.
        public Vector3 normal { get; internal set; }
    }

    // What one side of a contact pair receives in OnCollisionEnter: everything is about the other side.
    public class Collision
    {
        private readonly ContactPoint[] contacts;

        internal Collision(Collider other, Vector3 relativeVelocity, Vector3 impulse, ContactPoint contact)
        {
            collider = other;
            rigidbody = other != null ? other.attachedRigidbody : null;
            this.relativeVelocity = relativeVelocity;
            this.impulse = impulse;
            contacts = new[] { contact };
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }

        // Velocity of the other side relative to this one; its magnitude is the closing speed.
        public Vector3 relativeVelocity { get; }

        // Impulse applied to this side to stop the closing motion.
        public Vector3 impulse { get; }

        public int contactCount => contacts.Length;

        public ContactPoint GetContact(int index) => contacts[index];
    }
}
