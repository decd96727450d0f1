// Stand-in for the Unity engine: Animator over controller data the host builds (layers, states, clips, events).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorControllerLayer> layers = new List<AnimatorControllerLayer>();
    }

    public class AnimatorControllerLayer
    {
        public string name;
        public float defaultWeight = 1f;

        // The first state is the layer's default state.
        public List<AnimatorState> states = new List<AnimatorState>();
    }

    public class AnimatorState
    {
        public string name;
        public AnimationClip motion;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }

        public bool isLooping { get; set; }

        public AnimationEvent[] events { get; set; } = Array.Empty<AnimationEvent>();
    }

    public class AnimationEvent
    {
        public string functionName { get; set; }

        // Seconds into the clip.
        public float time { get; set; }

        public float floatParameter { get; set; }

        public int intParameter { get; set; }

        public string stringParameter { get; set; }

        // Set on the copy the Animator sends.
        public bool isFiredByAnimator { get; internal set; }

        public AnimatorStateInfo animatorStateInfo { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime, float length, bool loop)
        {
            this.fullPathHash = fullPathHash;
            this.shortNameHash = shortNameHash;
            this.normalizedTime = normalizedTime;
            this.length = length;
            this.loop = loop;
        }

        public int fullPathHash { get; }

        public int shortNameHash { get; }

        // Time in the state divided by its length; it keeps growing past 1.
        public float normalizedTime { get; }

        public float length { get; }

        public bool loop { get; }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == fullPathHash || hash == shortNameHash;
        }
    }

    public enum HumanBodyBones
    {
        Head = 10
    }

    // Each frame after Update the engine advances every enabled Animator: states move on by deltaTime,
    // a cross-fade ends after its duration, and the animation events passed on the way are sent
    // to the MonoBehaviours on this GameObject.
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        // The humanoid bone map.
        private List<HumanBodyBones> boneKeys = new List<HumanBodyBones>();
        private List<Transform> boneTransforms = new List<Transform>();

        [NonSerialized] private RuntimeAnimatorController builtFor;
        [NonSerialized] private List<Layer> layers = new List<Layer>();

        public float speed { get; set; } = 1f;

        public bool isHuman => boneKeys.Count > 0;

        public int layerCount => Layers.Count;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            int index = boneKeys.IndexOf(humanBoneId);
            return index >= 0 ? boneTransforms[index] : null;
        }

        public static int StringToHash(string name)
        {
            // FNV-1a over the UTF-16 characters.
            uint hash = 2166136261;
            foreach (char character in name)
            {
                hash ^= character;
                hash *= 16777619;
            }
            return unchecked((int)hash);
        }

        public int GetLayerIndex(string layerName) => Layers.FindIndex(layer => layer.data.name == layerName);

        public string GetLayerName(int layerIndex) => Layers[layerIndex].data.name;

        public float GetLayerWeight(int layerIndex) => Layers[layerIndex].weight;

        public void SetLayerWeight(int layerIndex, float weight)
        {
            Layers[layerIndex].weight = weight;
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return layerIndex >= 0 && layerIndex < Layers.Count && Layers[layerIndex].Find(stateID) != null;
        }

        public bool IsInTransition(int layerIndex) => Layers[layerIndex].next != null;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => Info(Layers[layerIndex].current);

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => Info(Layers[layerIndex].next);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        // Switches at once; normalizedTime is where in the state to start.
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            Layer target = LayerWith(stateNameHash, layer);
            if (target == null)
                return;
            Playing state = target.Find(stateNameHash);
            // This stub switches at once and defaults normalizedTime to 0, so it restarts a state
            // already playing; Unity applies Play at the Animator's next update and defaults
            // normalizedTime to negative infinity, which leaves a state already playing running.
            target.current = new Playing(state, normalizedTime * state.length);
            target.next = null;
        }

        // The state becomes the next one for fixedTransitionDuration seconds (starting fixedTimeOffset
        // seconds in), then the current one; a duration of 0 switches at once.
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            Layer target = LayerWith(stateHashName, layer);
            if (target == null)
                return;
            Playing state = new Playing(target.Find(stateHashName), fixedTimeOffset);
            if (fixedTransitionDuration <= 0f)
            {
                // A zero duration switches at once here; Unity applies cross-fades at the next
                // Animator update, so state info read straight after the call differs.
                target.current = state;
                target.next = null;
                return;
            }
            target.next = state;
            target.fadeDuration = fixedTransitionDuration;
            target.fadeElapsed = 0f;
        }

        internal void Advance(float deltaTime)
        {
            float step = deltaTime * speed;
            List<(string function, AnimationEvent data, AnimatorStateInfo info)> fired = new List<(string, AnimationEvent, AnimatorStateInfo)>();
            foreach (Layer layer in Layers)
            {
                Playing current = layer.current;
                Playing next = layer.next;
                current.Advance(step);
                if (next != null)
                {
                    next.Advance(step);
                    layer.fadeElapsed += step;
                    if (layer.fadeElapsed >= layer.fadeDuration)
                    {
                        layer.current = next;
                        layer.next = null;
                    }
                }
                current.CollectEvents(fired);
                next?.CollectEvents(fired);
            }

            foreach ((string function, AnimationEvent data, AnimatorStateInfo info) in fired)
            {
                AnimationEvent sent = new AnimationEvent
                {
                    functionName = data.functionName,
                    time = data.time,
                    floatParameter = data.floatParameter,
                    intParameter = data.intParameter,
                    stringParameter = data.stringParameter,
                    isFiredByAnimator = true,
                    animatorStateInfo = info
                };
                gameObject.SendMessage(function, sent);
            }
        }

        // The layers' run-time state, rebuilt when the controller changes.
        private List<Layer> Layers
        {
            get
            {
                if (!ReferenceEquals(builtFor, runtimeAnimatorController))
                {
                    builtFor = runtimeAnimatorController;
                    layers = new List<Layer>();
                    if (!(builtFor is null))
                    {
                        foreach (AnimatorControllerLayer data in builtFor.layers)
                            layers.Add(new Layer(data));
                    }
                }
                return layers;
            }
        }

        // The given layer, or with -1 the first layer that has the state.
        private Layer LayerWith(int stateHash, int layer)
        {
            if (layer >= 0)
            {
                if (layer < Layers.Count && Layers[layer].Find(stateHash) != null)
                    return Layers[layer];
            }
            else
            {
                Layer found = Layers.Find(candidate => candidate.Find(stateHash) != null);
                if (found != null)
                    return found;
            }
            Debug.LogWarning("Animator.GotoState: State could not be found");
            return null;
        }

        private static AnimatorStateInfo Info(Playing playing)
        {
            return playing == null ? default : playing.Info;
        }

        private sealed class Layer
        {
            internal readonly AnimatorControllerLayer data;
            internal float weight;
            internal Playing current;
            internal Playing next;
            internal float fadeDuration;
            internal float fadeElapsed;

            internal Layer(AnimatorControllerLayer data)
            {
                this.data = data;
                weight = data.defaultWeight;
                if (data.states.Count > 0)
                    current = new Playing(Describe(data.states[0]), 0f);
            }

            // A fresh description of the state with this full-path or short-name hash, or null.
            internal Playing Find(int hash)
            {
                foreach (AnimatorState state in data.states)
                {
                    Playing candidate = Describe(state);
                    if (candidate.fullPathHash == hash || candidate.shortNameHash == hash)
                        return candidate;
                }
                return null;
            }

            private Playing Describe(AnimatorState state)
            {
                return new Playing(state, StringToHash(data.name + "." + state.name), StringToHash(state.name));
            }
        }

        // A state being played and its time in seconds.
        private sealed class Playing
        {
            private readonly AnimatorState state;
            internal readonly int fullPathHash;
            internal readonly int shortNameHash;
            private float time;
            private float previousTime;

            // Just entered: an event at the start time fires on the first advance.
            private bool entered = true;
            private bool firstAdvance;

            internal Playing(AnimatorState state, int fullPathHash, int shortNameHash)
            {
                this.state = state;
                this.fullPathHash = fullPathHash;
                this.shortNameHash = shortNameHash;
            }

            internal Playing(Playing description, float startTime)
                : this(description.state, description.fullPathHash, description.shortNameHash)
            {
                time = startTime;
                previousTime = startTime;
            }

            private AnimationClip Clip => state.motion;

            internal float length => Clip != null ? Clip.length : 1f;

            private bool Looping => Clip != null && Clip.isLooping;

            internal AnimatorStateInfo Info => new AnimatorStateInfo(
                fullPathHash, shortNameHash, length > 0f ? time / length : 1f, length, Looping);

            internal void Advance(float step)
            {
                previousTime = time;
                time += step;
                firstAdvance = entered;
                entered = false;
            }

            // Events whose clip time lies in (previous, now] of this advance; looping clips wrap and
            // fire again, non-looping ones stop at their end.
            internal void CollectEvents(List<(string, AnimationEvent, AnimatorStateInfo)> fired)
            {
                if (Clip == null || Clip.events == null || time <= previousTime && !firstAdvance)
                    return;
                AnimatorStateInfo info = Info;
                if (!Looping || length <= 0f)
                {
                    foreach (AnimationEvent animationEvent in Clip.events)
                    {
                        if (Passed(animationEvent.time) && animationEvent.time <= length)
                            fired.Add((animationEvent.functionName, animationEvent, info));
                    }
                    return;
                }

                int firstLoop = (int)Math.Floor(previousTime / length);
                int lastLoop = (int)Math.Floor(time / length);
                for (int loop = firstLoop; loop <= lastLoop; loop++)
                {
                    foreach (AnimationEvent animationEvent in Clip.events)
                    {
                        if (Passed(animationEvent.time + loop * length))
                            fired.Add((animationEvent.functionName, animationEvent, info));
                    }
                }
            }

            private bool Passed(float eventTime)
            {
                bool afterStart = firstAdvance ? eventTime >= previousTime : eventTime > previousTime;
                return afterStart && eventTime <= time;
            }
        }
    }
}
