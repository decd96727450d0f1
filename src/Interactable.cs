/*
 * Holds the event raised on interaction, a flag for repeated firing while input is held, and a
 * random ID set at start.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Sytatia
{
    public class Interactable : MonoBehaviour
    {
        public bool continuous = false;
        public UnityEvent onInteract;
        public int ID;

        private void Start()
        {
            ID = Random.Range(0, 999999);
        }

        void Update()
        {

        }
    }
}
