// Stand-in for Unity's UnityEngine.Renderer and UnityEngine.MeshRenderer (engine not available here):
// they hold their materials; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private int m_InstancedFor;   // the instance id that owns copies (a clone of this renderer does not)

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { sharedMaterials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_InstancedFor = 0; }
        }

        // As in Unity, the first read gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; m_InstancedFor = GetInstanceID(); }
        }

        // No mesh here: the world bounds are an empty box at the object's position.
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        private void Instance()
        {
            if (m_InstancedFor == GetInstanceID()) return;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null)
                    m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_InstancedFor = GetInstanceID();
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
