using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Of the held inputs among aim, attack and sprint, the one that went down last has priority.
    /// Runs after InputManager and before the scripts that ask it.
    /// </summary>
    [DefaultExecutionOrder(-90)]
    [DisallowMultipleComponent]
    public class InputPrioritySorter : MonoBehaviour
    {
        /// <summary>
        /// Only the first InputPrioritySorter is kept. Any later instance destroys its own GameObject.
        /// </summary>
        public static InputPrioritySorter Instance;

        int frame;
        bool aimHeld;
        bool attackHeld;
        bool sprintHeld;
        int aimPressFrame;
        int attackPressFrame;
        int sprintPressFrame;

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogError("Found more than one Input Priority Sorter in the scene");
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        void Update()
        {
            InputManager input = InputManager.Instance;
            frame++;

            Track(input != null && input.aimIsPressed, ref aimHeld, ref aimPressFrame);
            Track(input != null && input.attackIsPressed, ref attackHeld, ref attackPressFrame);
            Track(input != null && input.sprintIsPressed, ref sprintHeld, ref sprintPressFrame);
        }

        void Track(bool isPressed, ref bool held, ref int pressFrame)
        {
            if (isPressed && !held)
                pressFrame = frame;
            held = isPressed;
        }

        public bool AimIsPriority()
        {
            return IsLatest(aimHeld, aimPressFrame);
        }

        public bool AttackIsPriority()
        {
            return IsLatest(attackHeld, attackPressFrame);
        }

        public bool SprintIsPriority()
        {
            return IsLatest(sprintHeld, sprintPressFrame);
        }

        // Inputs that went down on the same frame share the priority.
        bool IsLatest(bool held, int pressFrame)
        {
            return held
                && (!aimHeld || aimPressFrame <= pressFrame)
                && (!attackHeld || attackPressFrame <= pressFrame)
                && (!sprintHeld || sprintPressFrame <= pressFrame);
        }
    }
}
