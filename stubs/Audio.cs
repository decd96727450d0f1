// Stand-in for the Unity engine: audio clips, sources and the listener; played sounds print one line.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                return;
            }
            Console.WriteLine($"[audio] {clip.name} (one shot on {gameObject.name})");
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
            {
                return;
            }
            Console.WriteLine($"[audio] {clip.name} at {position}");
        }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
