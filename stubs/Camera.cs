// Stand-in for the Unity engine: Camera (field of view, Camera.main).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        // The first enabled Camera on an active GameObject tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject gameObject in Engine.gameObjects)
                {
                    if (gameObject.tag != "MainCamera" || !gameObject.activeInHierarchy)
                        continue;
                    Camera camera = gameObject.GetComponent<Camera>();
                    if (camera != null && camera.enabled)
                        return camera;
                }
                return null;
            }
        }
    }
}
