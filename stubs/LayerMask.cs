// Stand-in for the Unity engine: LayerMask and the layer names the host sets.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // Unity's built-in layers; the host adds its own with SetLayerName.
        private static readonly string[] layerNames = CreateBuiltInNames();

        private int mask;

        public int value
        {
            get => mask;
            set => mask = value;
        }

        public static implicit operator int(LayerMask layerMask) => layerMask.mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask layerMask;
            layerMask.mask = intVal;
            return layerMask;
        }

        // Host API: names a layer (0..31) for NameToLayer.
        public static void SetLayerName(int layer, string layerName)
        {
            // Unity has no such call, since its layer names come from the project's tag settings;
            // here any layer outside 0..31 throws an IndexOutOfRangeException.
            layerNames[layer] = layerName ?? string.Empty;
        }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < layerNames.Length; i++)
            {
                if (layerNames[i].Length > 0 && layerNames[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }

        private static string[] CreateBuiltInNames()
        {
            string[] names = new string[32];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = string.Empty;
            }
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }
    }
}
