// Stand-in for the UI Extensions' UnityEngine.UI.Extensions.Gradient2 mesh effect (plug-in not available
// here). It holds its settings; no mesh is tinted.
namespace UnityEngine.UI.Extensions
{
    public class Gradient2 : MonoBehaviour
    {
        public enum Type { Horizontal, Vertical }
        public enum Blend { Override, Multiply = 2 }

        [SerializeField] Type _gradientType;
        [SerializeField] Blend _blendMode = Blend.Multiply;
        [SerializeField] Gradient _effectGradient = new Gradient();

        public Type GradientType { get { return _gradientType; } set { _gradientType = value; } }
        public Blend BlendMode { get { return _blendMode; } set { _blendMode = value; } }
        public Gradient EffectGradient { get { return _effectGradient; } set { _effectGradient = value; } }
    }
}
