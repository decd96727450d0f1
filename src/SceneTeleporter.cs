using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sytatia
{
    [RequireComponent(typeof(Collider))]
    public class SceneTeleporter : MonoBehaviour
    {
        public int sceneIndexToLoad;

        private bool isLoading;

        /// <summary>
        /// Found via the parent chain, so the player's child colliders also trigger. Only the
        /// first qualifying enter starts the load.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (!isLoading && other.GetComponentInParent<PlayerHealth>())
            {
                isLoading = true;
                SceneManager.LoadSceneAsync(sceneIndexToLoad);
            }
        }
    }
}
