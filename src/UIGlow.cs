/*
 * Adds a soft halo to a UI Graphic by rewriting its mesh. ModifyMesh copies every source triangle
 * once per sample direction per ring, shifts each copy outward, fades its alpha, and then appends
 * the originals. Enabling or disabling the effect marks the Graphic's vertices dirty, so the mesh
 * is rebuilt with or without the halo.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Sytatia
{
    [AddComponentMenu("UI/Effects/UI Glow")]
    [RequireComponent(typeof(Graphic))]
    public sealed class UIGlow : BaseMeshEffect
    {
        [Tooltip("When enabled, the glow follows the Graphic's current color. " +
                 "This lets depleted resource cells automatically become dimmer.")]
        [SerializeField]
        bool useGraphicColor = true;

        [Tooltip("Glow color when Use Graphic Color is disabled. Its alpha always controls glow strength.")]
        [SerializeField]
        Color glowColor = new Color(0.0f, 1.0f, 1.0f, 0.24f);

        [Tooltip("Outer distance of the halo in Canvas pixels.")]
        [SerializeField]
        [Range(0.0f, 24.0f)]
        float radius = 5.0f;

        [Tooltip("Number of directions sampled around each ring. Higher values look smoother but add more UI vertices.")]
        [SerializeField]
        [Range(4, 24)]
        int samples = 12;

        [Tooltip("Number of concentric rings used to soften the halo.")]
        [SerializeField]
        [Range(1, 4)]
        int rings = 2;

        [Tooltip("Outer-ring strength relative to the inner glow.")]
        [SerializeField]
        [Range(0.0f, 1.0f)]
        float outerFalloff = 0.2f;

        public override void ModifyMesh(VertexHelper vertexHelper)
        {
            // Skipped when the radius or the glowColor alpha is near zero. This also applies when
            // useGraphicColor is on, because the glowColor alpha still scales every copy.
            if (!IsActive() || radius <= Mathf.Epsilon ||
                glowColor.a <= Mathf.Epsilon || vertexHelper.currentVertCount == 0)
            {
                return;
            }

            List<UIVertex> sourceVertices = new List<UIVertex>();
            // The stream is a flat triangle list, three vertices per triangle, which is the form
            // AddUIVertexTriangleStream takes back below.
            vertexHelper.GetUIVertexStream(sourceVertices);

            // Clamped again because serialized values can lie below the inspector ranges.
            int sampleCount = Mathf.Max(4, samples);
            int ringCount = Mathf.Max(1, rings);
            // Capacity covers the originals plus one copy per direction per ring. For example, a
            // 6-vertex quad with 12 samples and 2 rings becomes 150 vertices.
            List<UIVertex> glowVertices = new List<UIVertex>(
                sourceVertices.Count * (1 + sampleCount * ringCount));

            for (int ring = 1; ring <= ringCount; ring++)
            {
                // With 2 rings, radius 5 and falloff 0.2, ring 1 sits at 2.5 with strength 0.6,
                // and ring 2 sits at 5 with strength 0.2.
                float ringProgress = (float)ring / ringCount;
                float distance = radius * ringProgress;
                float strength = Mathf.Lerp(1.0f, outerFalloff, ringProgress);

                for (int sample = 0; sample < sampleCount; sample++)
                {
                    // Directions are evenly spaced around the circle; sample 0 points along +x.
                    float angle = sample * Mathf.PI * 2.0f / sampleCount;
                    Vector3 offset = new Vector3(
                        Mathf.Cos(angle) * distance,
                        Mathf.Sin(angle) * distance,
                        0.0f);

                    AppendGlowCopy(sourceVertices, glowVertices, offset, strength);
                }
            }

            // The source triangles are appended last so their text/fill render
            // above every halo.
            glowVertices.AddRange(sourceVertices);

            vertexHelper.Clear();
            vertexHelper.AddUIVertexTriangleStream(glowVertices);
        }

        void AppendGlowCopy(
            List<UIVertex> sourceVertices,
            List<UIVertex> outputVertices,
            Vector3 offset,
            float strength)
        {
            for (int i = 0; i < sourceVertices.Count; i++)
            {
                UIVertex vertex = sourceVertices[i];
                vertex.position += offset;

                Color source = vertex.color;
                Color color = useGraphicColor
                    ? source
                    : glowColor;
                // Alpha is the vertex's own alpha times the glowColor alpha times the ring
                // strength. With the defaults, a vertex with alpha 1 gets 0.24 × 0.6 = 0.144 on
                // ring 1.
                color.a = source.a * glowColor.a * strength;
                vertex.color = color;

                outputVertices.Add(vertex);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Marking the vertices dirty makes the Graphic rebuild its mesh, so the halo appears
            // or disappears without waiting for another change.
            graphic?.SetVerticesDirty();
        }

        protected override void OnDisable()
        {
            graphic?.SetVerticesDirty();
            base.OnDisable();
        }
    }
}
