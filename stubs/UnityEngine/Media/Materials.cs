// Stand-in for Unity's UnityEngine.Shader and UnityEngine.Material (engine not available here):
// a material holds named colour, float and int properties; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        private Shader() { }

        // Every name resolves: the shaders themselves are not here, only their identity.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!s_Shaders.TryGetValue(name, out Shader shader))
                s_Shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
        }

        public Shader shader { get; set; }

        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : default(Color);

        public void SetFloat(string name, float value) => m_Floats[name] = value;

        // Unity keeps ints as floats on the material.
        public void SetInt(string name, int value) => m_Floats[name] = value;
    }
}
