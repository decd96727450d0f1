// Stand-in for the Unity engine: Cinemachine 2.x impulse source; each impulse prints one line.
using System;
using System.Globalization;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public Vector3 m_DefaultVelocity = Vector3.down;

        public void GenerateImpulse()
        {
            GenerateImpulse(m_DefaultVelocity);
        }

        public void GenerateImpulse(Vector3 velocity)
        {
            Console.WriteLine($"[impulse] {gameObject.name} {velocity}");
        }

        public void GenerateImpulse(float force)
        {
            Console.WriteLine($"[impulse] {gameObject.name} {force.ToString("F2", CultureInfo.InvariantCulture)}");
        }
    }
}
