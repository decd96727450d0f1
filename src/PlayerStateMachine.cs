/*
 * Moves a Rigidbody player body through a hierarchical state machine. Awake finds the neighbour
 * components, builds the state factory and enters the Grounded root state; each Update runs the
 * state chain, whose transitions read IsGrounded, OnSlope and input. Each FixedUpdate refreshes
 * IsGrounded, OnSlope and groundY with a downward ray, then Move writes the velocity from input,
 * PlayerVelocity and ChargeSpeedMultiplier while holding RideHeight above the ground, and last a
 * dash state anywhere in the chain gets its physics step. States steer the body through shared
 * properties, and the dash sweeps the body's capsule with TryGetDashBlock.
 */
using UnityEngine;

namespace Sytatia
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    public class PlayerStateMachine : MonoBehaviour
    {
        #region Neighbours
        /// <summary>
        /// Filled in Awake; RequireComponent guarantees the Rigidbody exists, and player is just
        /// this object's transform.
        /// </summary>
        [HideInInspector] public Rigidbody rb;
        [HideInInspector] public Transform player;
        [HideInInspector] public GunStateMachine gunMachine;
        public CamStateMachine CameraMachine { get; private set; }
        public DualBladeStateMachine DualBladeMachine { get; private set; }
        #endregion

        #region Movement
        [Header("Movement")]
        [SerializeField] private float walkVelocity = 6f;
        [SerializeField] private float sprintVelocity = 10f;
        [SerializeField] private float crouchVelocity = 3f;
        [SerializeField] private bool canSprint = true;
        [Tooltip("Damping while the body coasts on ground or slope (no move input).")]
        [SerializeField, Min(0f)] private float groundDrag = 8f;
        [Tooltip("Damping while the body coasts in the air (no move input).")]
        [SerializeField, Min(0f)] private float airDrag = 0f;

        public float WalkVelocity => walkVelocity;
        public float SprintVelocity => sprintVelocity;
        public float CrouchVelocity => crouchVelocity;
        public bool CanSprint => canSprint;
        public float GroundDrag => groundDrag;
        public float AirDrag => airDrag;

        /// <summary>
        /// Target horizontal speed that Move applies; Awake starts it at walkVelocity and states
        /// replace it, as the sprint state does with SprintVelocity on entry.
        /// </summary>
        public float PlayerVelocity { get; set; }
        /// <summary>The glove slows the body while charging; 1 unless set.</summary>
        public float ChargeSpeedMultiplier { get; set; } = 1f;
        /// <summary>
        /// While true, Move returns at once, leaving velocity, damping and ride height alone so a
        /// state can drive the body itself.
        /// </summary>
        public bool DisableMovement { get; set; }
        public bool GameplayActionsLocked { get; set; }
        #endregion

        #region Crouch
        [Header("Crouch")]
        [SerializeField] private float startYScale = 1f;
        [SerializeField] private float crouchYScale = 0.5f;

        public float StartYScale => startYScale;
        public float CrouchYScale => crouchYScale;

        public Vector3 LocalScale
        {
            get { return transform.localScale; }
            set { transform.localScale = value; }
        }
        #endregion

        #region Ride Height
        /// <summary>
        /// States copy one of these four heights into RideHeight; the slope state takes
        /// CrouchSlopeHeight when it inherits a crouch and SlopeHeight otherwise.
        /// </summary>
        [Header("Ride Height")]
        [Tooltip("Height of this object's position above the ground it stands on.")]
        [SerializeField] private float normalHeight = 1.1f;
        [SerializeField] private float slopeHeight = 1.2f;
        [SerializeField] private float crouchHeight = 0.6f;
        [SerializeField] private float crouchSlopeHeight = 0.7f;
        /// <summary>
        /// With the defaults, 0.1 m below ride height gives 0.1 × 20 = 2 m/s upward; 0.5 m below
        /// would give 10 m/s, clamped to rideMaxSpeed's 5 m/s.
        /// </summary>
        [Tooltip("Vertical speed per metre of height error with which the body keeps its ride height.")]
        [SerializeField, Min(0f)] private float rideSpring = 20f;
        [Tooltip("Fastest vertical speed the ride height moves the body at.")]
        [SerializeField, Min(0f)] private float rideMaxSpeed = 5f;

        public float NormalHeight => normalHeight;
        public float SlopeHeight => slopeHeight;
        public float CrouchHeight => crouchHeight;
        public float CrouchSlopeHeight => crouchSlopeHeight;
        public float RideHeight { get; set; }
        #endregion

        #region Ground Check
        [Header("Ground Check")]
        [SerializeField] private LayerMask groundLayer = ~0;
        [Tooltip("How far below the ride height the ground is still found (steps down, landing).")]
        [SerializeField, Min(0f)] private float groundCheckDistance = 0.3f;
        [Tooltip("Ground steeper than this, in degrees, is a slope.")]
        [SerializeField, Range(0f, 90f)] private float minSlopeAngle = 10f;
        /// <summary>
        /// A reused buffer so the ray allocates nothing; hits past eight are not reported, and
        /// because results come unordered the loop searches them for the nearest.
        /// </summary>
        readonly RaycastHit[] groundHits = new RaycastHit[8];
        float groundY;

        public bool IsGrounded { get; private set; }
        public bool OnSlope { get; private set; }
        #endregion

        #region Dash
        [Header("Dash")]
        [Tooltip("Gap the dash keeps from what blocks it.")]
        [SerializeField, Min(0f)] private float dashCollisionSkin = 0.05f;
        [SerializeField] private LayerMask dashBlockLayers = ~0;
        readonly RaycastHit[] dashHits = new RaycastHit[16];
        CapsuleCollider bodyCollider;

        public float DashCollisionSkin => dashCollisionSkin;
        #endregion

        #region State Machine
        public PlayerBaseState currentState;
        public PlayerBaseState CurrentState { get { return currentState; } set { currentState = value; } }
        public PlayerStateFactory states;
        #endregion

        #region Unity Functions
        void Awake()
        {
            rb = GetComponent<Rigidbody>();
            player = transform;
            bodyCollider = GetComponent<CapsuleCollider>();
            CameraMachine = GetComponent<CamStateMachine>();
            DualBladeMachine = GetComponentInChildren<DualBladeStateMachine>();
            gunMachine = GetComponentInChildren<GunStateMachine>();

            // These defaults are set before the factory is built and Grounded is entered, so the
            // entered state can overwrite them.
            PlayerVelocity = walkVelocity;
            RideHeight = normalHeight;

            //Modular State set up
            states = new PlayerStateFactory(this);
            currentState = states.Grounded();
            currentState.EnterState();
        }

        void Update()
        {
            currentState.UpdateStates();
        }

        void FixedUpdate()
        {
            CheckGround();
            Move();

            // Walks from the root state down its sub-state chain; only a dash state gets a physics
            // step, wherever it sits in the chain.
            for (PlayerBaseState state = currentState; state != null; state = state.CurrentSubstate())
            {
                if (state is PlayerDashState dash)
                    dash.FixedUpdateState();
            }
        }
        #endregion

        #region Ground and Movement
        /// <summary>
        /// A ray down from the body finds the ground within reach of the ride height. The body counts
        /// as airborne while something pushes it up faster than the ride height ever moves it.
        /// </summary>
        void CheckGround()
        {
            // Reach uses the largest of RideHeight and the two standing heights: crouched with the
            // defaults, max(0.6, 1.1, 1.2) + 0.3 = 1.5 m, so a crouched body finds ground as far
            // down as a standing one.
            float reach = Mathf.Max(RideHeight, Mathf.Max(normalHeight, slopeHeight)) + groundCheckDistance;
            int count = Physics.RaycastNonAlloc(rb.position, Vector3.down, groundHits, reach, groundLayer, QueryTriggerInteraction.Ignore);

            bool found = false;
            float nearest = float.MaxValue;
            Vector3 normal = Vector3.up;

            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = groundHits[i];
                if (hit.collider == null || IsOwnCollider(hit.collider) || hit.distance >= nearest)
                    continue;

                found = true;
                nearest = hit.distance;
                groundY = hit.point.y;
                normal = hit.normal;
            }

            // The 0.1 margin lets the ride spring's own top speed pass: with rideMaxSpeed 5 the
            // body stays grounded up to 5.1 m/s upward, while a rise at 8 m/s reads as airborne
            // and the slope state then switches to Jump because velocity y is positive.
            IsGrounded = found && rb.linearVelocity.y <= rideMaxSpeed + 0.1f;
            // Only a grounded body can be on a slope; with minSlopeAngle 10, a 15-degree ramp
            // counts and flat ground at 0 degrees does not.
            OnSlope = IsGrounded && Vector3.Angle(Vector3.up, normal) > minSlopeAngle;
        }

        /// <summary>
        /// Unless a state disables movement (the dash), the body moves along the move input relative to
        /// the player's facing at PlayerVelocity x ChargeSpeedMultiplier, keeps its ride height above the
        /// ground, and coasts with the ground or air damping when no move input drives it.
        /// </summary>
        void Move()
        {
            if (DisableMovement)
                return;

            Vector2 input = InputManager.Instance != null
                ? InputManager.Instance.MoveInput
                : Vector2.zero;
            // This follows the root state, not IsGrounded; states change in Update, so between
            // losing the ground and the next Update the ground drag still applies.
            bool grounded = currentState == states.Grounded() || currentState == states.Slope();
            Vector3 velocity = rb.linearVelocity;

            if (input.sqrMagnitude > 0f)
            {
                Vector3 forward = player.forward;
                Vector3 right = player.right;
                forward.y = 0f;
                right.y = 0f;
                Vector3 move = forward.normalized * input.y + right.normalized * input.x;
                // ClampMagnitude stops diagonals being faster: input (1, 1) has length 1.41 and is
                // cut to 1, then scaled, e.g. walk 6 × ChargeSpeedMultiplier 0.5 = 3 m/s.
                move = Vector3.ClampMagnitude(move, 1f) * (PlayerVelocity * ChargeSpeedMultiplier);
                velocity.x = move.x;
                velocity.z = move.z;
                rb.linearDamping = 0f;
            }
            else
            {
                rb.linearDamping = grounded ? groundDrag : airDrag;
            }

            if (IsGrounded)
            {
                // Example: groundY 0, RideHeight 1.1 and body at 1.0 give error 0.1 and 2 m/s
                // upward; above the ride height the error turns negative and pulls down. The
                // gravity term below is positive because Physics.gravity.y is negative, e.g. 9.81
                // × 0.02 = 0.196 m/s at a 0.02 s step.
                float error = groundY + RideHeight - rb.position.y;
                velocity.y = Mathf.Clamp(error * rideSpring, -rideMaxSpeed, rideMaxSpeed);
                // Gravity is added back so that it does not pull the body under its ride height.
                if (rb.useGravity)
                    velocity.y -= Physics.gravity.y * Time.fixedDeltaTime;
            }

            rb.linearVelocity = velocity;
        }
        #endregion

        #region Dash
        /// <summary>
        /// Casts the player's body (its capsule, slimmed by the skin) along the dash, ignoring the
        /// player's own colliders and triggers, and returns the nearest hit. What the body already
        /// touches where the sweep starts (the floor under a body that stands up) is no block.
        /// </summary>
        public bool TryGetDashBlock(Vector3 velocity, float distance, out RaycastHit hit)
        {
            hit = default;
            // A zero velocity has no direction and a zero distance no sweep, so both report no
            // block with hit left default.
            if (velocity.sqrMagnitude <= 0f || distance <= 0f)
                return false;

            Vector3 direction = velocity.normalized;
            Vector3 bottom = transform.position;
            Vector3 top = bottom;
            float radius = 0.01f;

            if (bodyCollider != null)
            {
                Vector3 scale = transform.lossyScale;
                float worldRadius = bodyCollider.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
                // Example: height 2, radius 0.5 and unit scale give worldRadius 0.5 and
                // halfSegment 2 × 0.5 − 0.5 = 0.5, so the end spheres sit 0.5 above and below the
                // centre; the larger horizontal scale keeps a stretched capsule's radius from
                // being underestimated.
                float halfSegment = Mathf.Max(0f, bodyCollider.height * Mathf.Abs(scale.y) * 0.5f - worldRadius);
                Vector3 center = transform.TransformPoint(bodyCollider.center);
                bottom = center - transform.up * halfSegment;
                top = center + transform.up * halfSegment;
                // The skin slims the spheres, 0.5 − 0.05 = 0.45 with the defaults, so surfaces
                // that only graze the sides are missed; the radius never drops below 0.01.
                radius = Mathf.Max(0.01f, worldRadius - dashCollisionSkin);
            }

            float nearest = float.MaxValue;
            // Spheres swept from both capsule ends stand in for a capsule cast; nearest is shared
            // by ref, so the top cast replaces the bottom's hit only when closer.
            bool found = CastBody(bottom, radius, direction, distance, ref nearest, ref hit);
            if (top != bottom)
                found |= CastBody(top, radius, direction, distance, ref nearest, ref hit);
            return found;
        }

        bool CastBody(Vector3 origin, float radius, Vector3 direction, float distance, ref float nearest, ref RaycastHit nearestHit)
        {
            int count = Physics.SphereCastNonAlloc(origin, radius, direction, dashHits, distance, dashBlockLayers, QueryTriggerInteraction.Ignore);
            bool found = false;

            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = dashHits[i];
                // A sphere cast reports colliders already overlapping its start at distance 0, so
                // the distance test is what leaves them out.
                if (hit.collider == null || IsOwnCollider(hit.collider) || hit.distance <= 0f || hit.distance >= nearest)
                    continue;

                found = true;
                nearest = hit.distance;
                nearestHit = hit;
            }

            return found;
        }

        /// <summary>
        /// Any collider under this transform or on this rigidbody counts as the player's own; the
        /// ground ray and both dash casts use this test.
        /// </summary>
        bool IsOwnCollider(Collider other)
        {
            return other.transform.IsChildOf(transform) ||
                (rb != null && other.attachedRigidbody == rb);
        }
        #endregion
    }
}
