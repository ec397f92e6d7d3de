// Stand-in for Unity's UnityEngine.UI layout groups (engine not available here): the component types only,
// with no settings and no state; children are not arranged.
namespace UnityEngine.UI
{
    public abstract class LayoutGroup : MonoBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }
}
