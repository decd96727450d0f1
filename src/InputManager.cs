using UnityEngine;
using UnityEngine.InputSystem;

namespace Sytatia
{
    /// <summary>
    /// Reads the keyboard and mouse once a frame, before the scripts that read it.
    /// Key map: W A S D move, mouse look, Left Shift sprint, Left Ctrl crouch, Space dash,
    /// left mouse attack, right mouse aim (block), E interact, F glove.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    [DisallowMultipleComponent]
    public class InputManager : MonoBehaviour
    {
        /// <summary>
        /// Only the first InputManager is kept. Any later instance destroys its own GameObject.
        /// </summary>
        public static InputManager Instance;

        #region Glove Gesture Settings
        [Header("Glove Gestures")]
        [Tooltip("Seconds after a short press is released in which a second press counts as a double tap.")]
        [SerializeField, Min(0f)] private float doubleTapWindow = 0.25f;
        [Tooltip("Seconds the glove button must be held before it starts charging.")]
        [SerializeField, Min(0f)] private float holdTime = 0.3f;
        [Tooltip("Seconds of charging that reach full charge.")]
        [SerializeField, Min(0.01f)] private float fullChargeTime = 1f;
        #endregion

        #region Input (read-only)
        [Header("Input (read-only)")]
        public bool moveIsPressed;
        public bool sprintIsPressed;
        public bool crouchIsPressed;
        public bool dashIsPressed;
        public bool attackIsPressed;
        public bool aimIsPressed;
        public bool interactIsPressed;

        /// <summary>x right, y forward.</summary>
        public Vector2 MoveInput { get; private set; }
        /// <summary>This frame's mouse motion, +x right, +y up.</summary>
        public Vector2 LookInput { get; private set; }
        #endregion

        #region Glove (read-only)
        [Header("Glove (read-only)")]
        public bool gloveEquipped;
        public bool gloveTap;
        public bool gloveDoubleTap;
        public bool gloveCharging;
        public float gloveChargeNormalized;
        public bool gloveBlastFired;
        public float gloveBlastCharge;

        bool glovePressActive;
        bool glovePressCounts;
        float glovePressTime;
        bool gloveTapPending;
        float gloveTapTime;
        #endregion

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogError("Found more than one Input Manager in the scene");
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        void Update()
        {
            Keyboard keyboard = Keyboard.current;
            Mouse mouse = Mouse.current;

            if (keyboard == null || mouse == null)
                return;

            float x = (keyboard[Key.D].isPressed ? 1f : 0f) - (keyboard[Key.A].isPressed ? 1f : 0f);
            float y = (keyboard[Key.W].isPressed ? 1f : 0f) - (keyboard[Key.S].isPressed ? 1f : 0f);
            Vector2 move = new Vector2(x, y);
            MoveInput = move.sqrMagnitude > 1f ? move.normalized : move;
            moveIsPressed = MoveInput.sqrMagnitude > 0f;
            LookInput = mouse.delta.ReadValue();

            sprintIsPressed = keyboard[Key.LeftShift].isPressed;
            crouchIsPressed = keyboard[Key.LeftCtrl].isPressed;
            // The dash is a press: true only on the frame the key goes down.
            dashIsPressed = keyboard[Key.Space].wasPressedThisFrame;
            attackIsPressed = mouse.leftButton.isPressed;
            aimIsPressed = mouse.rightButton.isPressed;

            // Set on the press and cleared on the release; Interactor clears it early for one-shot objects,
            // and holding the key does not set it again.
            if (keyboard[Key.E].wasPressedThisFrame)
                interactIsPressed = true;
            else if (!keyboard[Key.E].isPressed)
                interactIsPressed = false;

            UpdateGloveGestures(
                keyboard[Key.F].wasPressedThisFrame,
                keyboard[Key.F].isPressed,
                Time.unscaledDeltaTime);
        }

        /// <summary>
        /// Turns the glove button into gestures: a short press is a tap once the double-tap window has
        /// passed with no second press, a second press inside the window is a double tap, holding past
        /// the hold time charges, and the release after charging fires the blast with its charge.
        /// </summary>
        void UpdateGloveGestures(bool pressedThisFrame, bool isPressed, float deltaTime)
        {
            ConsumeGloveGestures();

            if (gloveTapPending)
            {
                gloveTapTime += deltaTime;
                if (gloveTapTime > doubleTapWindow)
                {
                    gloveTapPending = false;
                    gloveTap = true;
                }
            }

            if (pressedThisFrame)
            {
                glovePressActive = true;
                glovePressTime = 0f;
                // The second press of a double tap is used up by it: it neither taps nor charges.
                glovePressCounts = !gloveTapPending;
                if (gloveTapPending)
                {
                    gloveTapPending = false;
                    gloveDoubleTap = true;
                }
            }
            else if (glovePressActive && isPressed)
            {
                glovePressTime += deltaTime;
            }

            if (glovePressActive && glovePressCounts && isPressed && glovePressTime >= holdTime)
            {
                gloveCharging = true;
                gloveChargeNormalized = Mathf.Clamp01((glovePressTime - holdTime) / fullChargeTime);
            }

            if (glovePressActive && !isPressed)
            {
                if (glovePressCounts)
                {
                    if (gloveCharging)
                    {
                        gloveBlastFired = true;
                        gloveBlastCharge = gloveChargeNormalized;
                    }
                    else
                    {
                        gloveTapPending = true;
                        gloveTapTime = 0f;
                    }
                }

                glovePressActive = false;
                gloveCharging = false;
                gloveChargeNormalized = 0f;
            }
        }

        /// <summary>
        /// Clears the one-frame gestures (tap, double tap, blast fired).
        /// </summary>
        public void ConsumeGloveGestures()
        {
            gloveTap = false;
            gloveDoubleTap = false;
            gloveBlastFired = false;
        }
    }
}
