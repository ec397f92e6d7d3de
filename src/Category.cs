using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One gallery row: a title and a horizontal list with one cell per shown image of its category.
/// The row's LoopHorizontalScrollRect is on the same GameObject.
/// </summary>
public class Category : MonoBehaviour
{
    [SerializeField] private Text _Title;

    private CategoryScriptable _scriptable;
    private string _categoryName;

    public string CategoryName => _categoryName;

    public void SetCategory(string categoryName, CategoryScriptable scriptable)
    {
        _categoryName = categoryName;
        _scriptable = scriptable;
        if (_Title != null)
        {
            _Title.text = categoryName;
        }

        var scrollRect = GetComponent<LoopHorizontalScrollRect>();

        // Cells are cloned from this row's own copy of the cell prefab. The copy carries a CellLink
        // that hands each new cell this row in Awake, which runs as the cell is instantiated and
        // so before its first ScrollCellIndex. The copy sits under an inactive holder and is
        // never shown.
        var holder = new GameObject("CellTemplate");
        holder.transform.SetParent(transform);
        holder.SetActive(false);
        GameObject source = scrollRect.prefabSource.prefab;
        GameObject template = Instantiate(source, holder.transform, false);
        template.name = source.name;
        template.AddComponent<CellLink>()._Row = this;
        scrollRect.prefabSource.prefab = template;

        scrollRect.totalCount = scriptable.GetVoxelImagesList().Count;
        scrollRect.RefillCells();
    }

    /// <summary>
    /// The idx-th shown image of this row, or null past its end.
    /// </summary>
    public VoxelImageScriptable GetScriptableVoxel(int idx)
    {
        var images = _scriptable.GetVoxelImagesList();
        return idx >= 0 && idx < images.Count ? images[idx] : null;
    }

    private class CellLink : MonoBehaviour
    {
        public Category _Row;

        private void Awake()
        {
            var tile = GetComponent<VoxelPaintingImage>();
            if (tile != null)
            {
                tile.ProvideCategory(_Row);
            }
        }
    }
}
