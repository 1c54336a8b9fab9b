// Stand-in for the Unity engine: renderers, which only hold what the game sets on them (nothing is drawn).
namespace UnityEngine
{
    public class Material : Object
    {
        public Vector2 mainTextureOffset { get; set; }
    }

    public class Renderer : Component
    {
        [System.NonSerialized] Material m_material;

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        /// <summary>This renderer's own material (made on first use).</summary>
        public Material material
        {
            get { return m_material ?? (m_material = new Material { name = name + " (Instance)" }); }
            set { m_material = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A line through points, as the game last set them.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];

        public int positionCount
        {
            get { return m_positions.Length; }
            set { System.Array.Resize(ref m_positions, value); }
        }

        public void SetPositions(Vector3[] positions)
        {
            m_positions = (Vector3[])positions.Clone();
        }
    }
}

namespace UnityEngine
{
    /// <summary>Text drawn in the world; it holds its text.</summary>
    public class TextMesh : Component
    {
        public string text { get; set; }
    }
}
