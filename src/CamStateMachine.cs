using UnityEngine;

namespace Sytatia
{
    [DisallowMultipleComponent]
    public class CamStateMachine : MonoBehaviour
    {
        #region Looking
        [Header("Looking")]
        [Tooltip("Turned left and right by the look input. Defaults to this object.")]
        [SerializeField] private Transform player;
        [Tooltip("Tilted up and down by the look input. Defaults to the main camera.")]
        [SerializeField] private Transform cameraHolder;
        [Tooltip("Degrees turned per unit of look input (mouse motion per frame).")]
        [SerializeField, Min(0f)] private float sensitivity = 0.1f;
        [Tooltip("Fraction of the sensitivity kept while SlowCam is on (readying or slashing).")]
        [SerializeField, Range(0f, 1f)] private float slowedSensitivityMultiplier = 0.25f;
        [SerializeField, Range(0f, 90f)] private float maxPitch = 85f;
        private float yaw;
        private float pitch;
        private bool camSlowed;
        #endregion

        #region Field of View
        [Header("Field of View")]
        [Tooltip("Resting field of view. Zero takes the main camera's value on Awake.")]
        [SerializeField] private float baseFov;
        [SerializeField] private float dashFovIncrease = 12f;
        [Tooltip("Degrees per second the dash widening goes in and out.")]
        [SerializeField, Min(0f)] private float dashFovSpeed = 120f;
        [SerializeField] private float perfectParryFovKick = 8f;
        [SerializeField, Min(0.01f)] private float perfectParryFovKickDuration = 0.3f;
        [SerializeField] private float objectCatchFovKick = 3f;
        [SerializeField, Min(0.01f)] private float objectCatchFovKickDuration = 0.15f;
        [SerializeField] private float baseballFovKick = 10f;
        [SerializeField, Min(0.01f)] private float baseballFovKickDuration = 0.35f;
        private Camera playerCamera;
        private bool dashFovActive;
        private float dashFovOffset;
        private float kickAmount;
        private float kickDuration;
        private float kickTime;
        #endregion

        public CamBaseState currentState;
        public CamStateFactory states;

        void Awake()
        {
            if (player == null)
                player = transform;

            playerCamera = Camera.main;
            if (cameraHolder == null && playerCamera != null)
                cameraHolder = playerCamera.transform;

            if (baseFov <= 0f)
                baseFov = playerCamera != null ? playerCamera.fieldOfView : 60f;

            Vector3 forward = player.forward;
            yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;

            states = new CamStateFactory(this);
            currentState = states.Idle();
            currentState.EnterState();
        }

        void Update()
        {
            Look();
            currentState.UpdateStates();
            UpdateFov();
        }

        void Look()
        {
            if (InputManager.Instance == null)
                return;

            Vector2 look = InputManager.Instance.LookInput * sensitivity;
            if (camSlowed)
                look *= slowedSensitivityMultiplier;

            yaw += look.x;
            pitch = Mathf.Clamp(pitch - look.y, -maxPitch, maxPitch);

            player.rotation = Quaternion.Euler(0f, yaw, 0f);
            if (cameraHolder != null)
                cameraHolder.rotation = Quaternion.Euler(pitch, yaw, 0f);
        }

        void UpdateFov()
        {
            if (playerCamera == null)
                playerCamera = Camera.main;
            if (playerCamera == null)
                return;

            dashFovOffset = Mathf.MoveTowards(
                dashFovOffset,
                dashFovActive ? dashFovIncrease : 0f,
                dashFovSpeed * Time.deltaTime);

            float kickOffset = 0f;
            if (kickTime < kickDuration)
            {
                kickTime += Time.deltaTime;
                // The punch is at full size at once and eases back to nothing over its duration.
                kickOffset = kickAmount * (1f - Mathf.SmoothStep(0f, 1f, kickTime / kickDuration));
            }

            playerCamera.fieldOfView = baseFov + dashFovOffset + kickOffset;
        }

        void PlayFovKick(float amount, float duration)
        {
            kickAmount = amount;
            kickDuration = duration;
            kickTime = 0f;
        }

        public void SlowCam(bool slow)
        {
            camSlowed = slow;
        }

        public void SetDashFovActive(bool active)
        {
            dashFovActive = active;
        }

        public void PlayPerfectParryFovKick()
        {
            PlayFovKick(perfectParryFovKick, perfectParryFovKickDuration);
        }

        public void PlayObjectCatchFovKick()
        {
            PlayFovKick(objectCatchFovKick, objectCatchFovKickDuration);
        }

        public void PlayBaseballFovKick()
        {
            PlayFovKick(baseballFovKick, baseballFovKickDuration);
        }
    }
}
