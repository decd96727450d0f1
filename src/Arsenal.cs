using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Which weapon the holder has out, shared by the blade, glove and gun state machines on the
    /// same object.
    /// </summary>
    [DisallowMultipleComponent]
    public class Arsenal : MonoBehaviour
    {
        public enum WeaponMode
        {
            Gun,
            DualBlade
        }

        public WeaponMode currentMode;
        [Tooltip("ID of the active gun, or -1 when no gun is out.")]
        public int currentID = -1;
        public int lastID = -1;

        [HideInInspector] public DualBladeStateMachine dualBladeStateMachine;

        public bool GameplaySuppressed { get; private set; }

        private void Awake()
        {
            dualBladeStateMachine = GetComponent<DualBladeStateMachine>();
        }
    }
}
