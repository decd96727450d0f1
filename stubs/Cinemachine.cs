// Stand-in for the Unity engine: Cinemachine 2.x impulse source; each impulse prints one line.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public void GenerateImpulse(Vector3 velocity)
        {
            Console.WriteLine($"[impulse] {gameObject.name} {velocity}");
        }
    }
}
