/*
 * Singleton main-menu component, where a duplicate logs an error and destroys its own GameObject
 * in Awake. New game loads build index 2 asynchronously. Resume runs only when a save exists, and
 * both paths restore time scale and unpause audio before loading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sytatia
{
    public class MainMenu : MonoBehaviour
    {
        public static MainMenu Instance;

        public bool loadScene;
        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("Found more than one Main Menu in the scene");
                Destroy(this.gameObject);
                return;
            }
            Instance = this;
        }

        public void NewGame()
        {
            SceneManager.LoadSceneAsync(2);
            Time.timeScale = 1f;
            AudioListener.pause = false;
        }

        /// <summary>
        /// When no save exists only a warning is logged, and the time scale and audio pause stay as
        /// they were.
        /// </summary>
        public async void Resume()
        {
            if (!SaveSystem.SaveExists())
            {
                Debug.LogWarning("No save file found.");
                return;
            }

            Time.timeScale = 1f;
            AudioListener.pause = false;

            GameManager.Instance.LoadAsync();
        }

        public void Quit()
        {
            Application.Quit();
        }

        public void Options()
        {

        }

    }
}
