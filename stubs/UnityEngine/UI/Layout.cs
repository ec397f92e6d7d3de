// Stand-in for Unity's UnityEngine.UI layout groups (engine not available here). They hold their state only;
// children are not arranged.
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
