/*
 * Each frame, unless the camera is in its aim state, casts a ray forward from this object against
 * the interactable layer to update the crosshair. When the hit collider has an Interactable and
 * interact is pressed, its event is invoked.
 */
using UnityEngine;

namespace Sytatia
{
    public class Interactor : MonoBehaviour
    {
        [SerializeField]
        private float raycastDistance = 3f;
        public CamStateMachine cam;
        public PlayerCrosshair crosshair;
        [SerializeField]
        private LayerMask interactableLayer;
        private Interactable interactable;

        private void Update()
        {
            if (cam.currentState != cam.states.Aim() && Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, raycastDistance, interactableLayer))
            {
                // Any hit on the layer shows the interact crosshair, even when that collider has
                // no Interactable component.
                crosshair.SetInteractCrosshair();
                if (hit.collider.GetComponent<Interactable>())
                {
                    // The cached component is replaced only when none is cached or the hit one has
                    // a different ID.
                    if (interactable == null || interactable.ID != hit.collider.GetComponent<Interactable>().ID)
                    {
                        interactable = hit.collider.GetComponent<Interactable>();                            
                    }
                    
                    if (InputManager.Instance.interactIsPressed == true)
                    {
                        interactable.onInteract.Invoke();
                        // Clearing the press makes a non-continuous event fire once per press;
                        // continuous ones fire every frame while held.
                        if (!interactable.continuous)
                        {
                            InputManager.Instance.interactIsPressed = false;
                        }
                    }
                }
            }
            else
            {
                crosshair.ResetInteractCrosshair();
            }
        }
    }
}
