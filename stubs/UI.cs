// Stand-in for the Unity engine: uGUI graphics, images and mesh effects; a graphic rebuilds its mesh as soon as it is marked dirty.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    // One vertex of a UI mesh.
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;

        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, color = new Color32(255, 255, 255, 255) };
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    // The vertices and triangles of a UI mesh while it is built.
    public class VertexHelper
    {
        private readonly List<UIVertex> vertices = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(UIVertex vertex)
        {
            vertices.Add(vertex);
        }

        public void AddTriangle(int index0, int index1, int index2)
        {
            indices.Add(index0);
            indices.Add(index1);
            indices.Add(index2);
        }

        // Fills stream with three vertices per triangle.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int index in indices)
            {
                stream.Add(vertices[index]);
            }
        }

        // Adds a triangle for every three vertices of the stream.
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            int start = vertices.Count;
            vertices.AddRange(verts);
            for (int i = 0; i + 2 < verts.Count; i += 3)
            {
                AddTriangle(start + i, start + i + 1, start + i + 2);
            }
        }
    }

    public abstract class Graphic : EventSystems.UIBehaviour
    {
        private Color graphicColor = Color.white;

        public virtual Color color
        {
            get => graphicColor;
            set
            {
                if (graphicColor.Equals(value))
                {
                    return;
                }
                graphicColor = value;
                SetVerticesDirty();
            }
        }

        // The mesh of the last rebuild, as a triangle stream (three vertices per triangle).
        public List<UIVertex> LastMesh { get; private set; } = new List<UIVertex>();

        // Rebuilds at once: a quad in the graphic's colour, then every active and enabled mesh effect on this object.
        public virtual void SetVerticesDirty()
        {
            if (!IsActive())
            {
                return;
            }

            VertexHelper vertexHelper = new VertexHelper();
            OnPopulateMesh(vertexHelper);
            foreach (BaseMeshEffect effect in GetComponents<BaseMeshEffect>())
            {
                if (effect.isActiveAndEnabled)
                {
                    effect.ModifyMesh(vertexHelper);
                }
            }

            List<UIVertex> stream = new List<UIVertex>();
            vertexHelper.GetUIVertexStream(stream);
            LastMesh = stream;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetVerticesDirty();
        }

        // A 100 x 100 quad centred on the object, as two triangles.
        protected virtual void OnPopulateMesh(VertexHelper vertexHelper)
        {
            vertexHelper.Clear();
            Color32 vertexColor = color;
            AddCorner(vertexHelper, -50f, -50f, vertexColor);
            AddCorner(vertexHelper, -50f, 50f, vertexColor);
            AddCorner(vertexHelper, 50f, 50f, vertexColor);
            AddCorner(vertexHelper, 50f, -50f, vertexColor);
            vertexHelper.AddTriangle(0, 1, 2);
            vertexHelper.AddTriangle(2, 3, 0);
        }

        private static void AddCorner(VertexHelper vertexHelper, float x, float y, Color32 vertexColor)
        {
            UIVertex vertex = UIVertex.simpleVert;
            vertex.position = new Vector3(x, y, 0f);
            vertex.color = vertexColor;
            vertexHelper.AddVert(vertex);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private float fill = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    public abstract class BaseMeshEffect : EventSystems.UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();

        public abstract void ModifyMesh(VertexHelper vh);

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        protected override void OnDisable()
        {
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
            base.OnDisable();
        }
    }
}
