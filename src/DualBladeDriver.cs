using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    /// <summary>
    /// Smooths mouse delta during slash input and logs the initial direction of each swing.
    /// </summary>
    [MovedFrom(true, sourceNamespace: "Sytatia", sourceAssembly: "Sytatia.Core", sourceClassName: "KatanaDriver")]
    public class DualBladeDriver : MonoBehaviour
    {
        [HideInInspector] public bool isSwinging = false;

        [Header("Input Smoothing")]
        [Range(0.01f, 0.5f)]
        public float smoothing = 0.15f;

        private Vector2 smoothedInput;
        private string currentAction;

        /// <summary>
        /// Begins input processing for a new swing in the specified action.
        /// </summary>
        /// <param name="startDirection">Initial mouse direction used to seed the swing.</param>
        /// <param name="action">Action name to associate with the swing (for debugging).</param>
        public void BeginSwing(Vector2 startDirection, string action)
        {
            isSwinging = true;
            smoothedInput = startDirection;
            currentAction = action;
            Debug.Log($"[DualBladeDriver] {currentAction} started — initial direction: {GetDirectionName(startDirection)}");
        }

        /// <summary>
        /// Feeds raw mouse delta into the smoothed swing input.
        /// </summary>
        /// <param name="mouseDelta">Aggregated mouse movement since the last frame.</param>
        public void FeedInput(Vector2 mouseDelta)
        {
            if (!isSwinging) return;

            smoothedInput = Vector2.Lerp(smoothedInput, mouseDelta, 1f - smoothing);
        }

        /// <summary>
        /// Stops processing input for the current swing.
        /// </summary>
        public void EndSwing()
        {
            isSwinging = false;
        }

        private string GetDirectionName(Vector2 dir)
        {
            if (dir.magnitude < 0.1f) return "neutral";

            float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
            if (angle < 0) angle += 360f;

            if      (angle < 22.5f || angle >= 337.5f) return "RIGHT";
            else if (angle < 67.5f)  return "UP-RIGHT";
            else if (angle < 112.5f) return "UP";
            else if (angle < 157.5f) return "UP-LEFT";
            else if (angle < 202.5f) return "LEFT";
            else if (angle < 247.5f) return "DOWN-LEFT";
            else if (angle < 292.5f) return "DOWN";
            else return "DOWN-RIGHT";
        }
    }
}
