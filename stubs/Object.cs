// Stand-in for the Unity engine: Object (identity, destroyed-is-null, Destroy, Instantiate, Find), EntityId.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;

        private readonly int instanceId = ++lastInstanceId;
        private string objectName = "";

        // Set when the object is really destroyed (end of frame, scene unload or Engine.Reset).
        internal bool destroyed;

        // A component's name is its GameObject's name, as in Unity.
        public string name
        {
            get => this is Component component ? component.gameObject.name : objectName;
            set
            {
                if (this is Component component)
                    component.gameObject.name = value;
                else
                    objectName = value;
            }
        }

        public EntityId GetEntityId() => new EntityId(instanceId);

        // A destroyed object equals null and is false as a bool.
        public static bool operator ==(Object a, Object b)
        {
            if (a is null)
                return b is null || b.destroyed;
            if (b is null)
                return a.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => !(obj is null) && !obj.destroyed;

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return this == (Object)other;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Destroys a GameObject (with its children) or a component at the end of the frame,
        // or once t seconds of scaled time have passed.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null)
                return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target is Component component ? component.gameObject : target as GameObject;
            if (gameObject == null)
                return;
            if (gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            gameObject.SetPersistent(true);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, true, position, rotation);
        }

        // Components (or GameObjects) on active GameObjects of the loaded scenes, DontDestroyOnLoad included.
        public static T[] FindObjectsByType<T>() where T : Object
        {
            return FindObjectsByType<T>(FindObjectsSortMode.None);
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject gameObject in Engine.gameObjects)
            {
                if (!gameObject.activeInHierarchy)
                    continue;
                if (gameObject is T asT)
                    found.Add(asT);
                foreach (Component component in gameObject.components)
                {
                    if (component is T match)
                        found.Add(match);
                }
            }
            if (sortMode == FindObjectsSortMode.InstanceID)
                found.Sort((a, b) => a.instanceId.CompareTo(b.instanceId));
            return found.ToArray();
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            T[] found = FindObjectsByType<T>();
            return found.Length > 0 ? found[0] : null;
        }
    }

    public enum FindObjectsSortMode
    {
        None = 0,
        InstanceID = 1
    }

    // Identifies one object for its lifetime; two ids are equal when they name the same object.
    public readonly struct EntityId : IEquatable<EntityId>
    {
        private readonly int value;

        internal EntityId(int value)
        {
            this.value = value;
        }

        public bool Equals(EntityId other) => value == other.value;

        public override bool Equals(object other) => other is EntityId id && Equals(id);

        public override int GetHashCode() => value;

        public override string ToString() => value.ToString();
    }
}
