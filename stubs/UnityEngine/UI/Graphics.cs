// Stand-in for Unity's UnityEngine.UI graphics (Graphic, MaskableGraphic, Image, RawImage, Text; engine not
// available here). They hold their state only; nothing is drawn. Unity's UIBehaviour base is flattened.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        static Material s_DefaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;

        /// <summary>The material used when none is set, shared by every graphic as in Unity.</summary>
        public static Material defaultGraphicMaterial
        {
            get { return s_DefaultMaterial ?? (s_DefaultMaterial = new Material(Shader.Find("UI/Default"))); }
        }

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
            set { m_Material = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = string.Empty;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }
}
