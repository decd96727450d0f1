// Stand-in for the Unity engine: AnimationCurve and Keyframe, evaluated linearly between keys.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] curveKeys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // The keys, kept sorted by time.
        public Keyframe[] keys
        {
            get => (Keyframe[])curveKeys.Clone();
            set
            {
                curveKeys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
                Array.Sort(curveKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => curveKeys.Length;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        // The value at time: straight lines between keys, held flat before the first and after the last.
        public float Evaluate(float time)
        {
            if (curveKeys.Length == 0)
            {
                return 0f;
            }
            if (time <= curveKeys[0].time)
            {
                return curveKeys[0].value;
            }
            for (int i = 1; i < curveKeys.Length; i++)
            {
                Keyframe next = curveKeys[i];
                if (time <= next.time)
                {
                    Keyframe previous = curveKeys[i - 1];
                    // Keys are joined by straight lines here, whereas Unity evaluates a Hermite
                    // curve through each key's tangents, so values between keys differ unless the
                    // tangents follow the line.
                    float span = next.time - previous.time;
                    float t = span > 0f ? (time - previous.time) / span : 1f;
                    return previous.value + (next.value - previous.value) * t;
                }
            }
            return curveKeys[curveKeys.Length - 1].value;
        }
    }
}
