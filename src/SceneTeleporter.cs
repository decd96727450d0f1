using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sytatia
{
    [RequireComponent(typeof(Collider))]
    public class SceneTeleporter : MonoBehaviour
    {
        public int sceneIndexToLoad;

        /// <summary>
        /// Found via the parent chain, so the player's child colliders also trigger. Each
        /// qualifying enter starts another load.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponentInParent<PlayerHealth>())
            {
                SceneManager.LoadSceneAsync(sceneIndexToLoad);
            }
        }
    }
}
