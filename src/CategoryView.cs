/*
 * Builds one horizontally scrolling row per category from the Categories asset and parents each
 * row under this transform. Initialize creates the rows and then sizes the vertical content to fit
 * them. It skips calendar periods outside today's date and categories marked hidden. Every row
 * gets the current ParentScrollRect, so that field must be set before Initialize. A static
 * scene-to-category map is created on Initialize if it is absent and set to null when this view is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CategoryView : MonoBehaviour
{
    public ScrollRect ParentScrollRect;
    [SerializeField] Categories _Categories;
    [SerializeField] GameObject _CategoryPrefab;
    [SerializeField] RectTransform _ContentRectTransform;
    [SerializeField] bool _ShowHiddenCategories=false;
    [SerializeField] VerticalLayoutGroup _VerticalLayoutGroup;
    [SerializeField] GameObject _calendarPrefab;

    private List<LoopHorizontalScrollRect> horizontalScrollRects;

    public static Dictionary<string, string> SceneToCategory;

    public List<Category> CategoryObjects;

    /// <summary>
    /// Only valid after Initialize, which creates horizontalScrollRects; every row created since
    /// then is refreshed.
    /// </summary>
    public void RefreshCategorieScrollRects()
    {
        foreach (var horizontalRects in horizontalScrollRects)
        {
            horizontalRects.RefreshCells();
        }
    }

    /// <summary>
    /// Always returns false, so CreateCategoryObjects skips every category whose IsHidden is set.
    /// </summary>
    public bool ShowHiddenCategories
    {
        get
        {
            return false;
        }
    }
    public Categories Categories
    {
        get
        {
            return _Categories;
        }
        set
        {
            _Categories = value;
        }
    }

    public void Initialize()
    {
        if (SceneToCategory == null)
        {
            SceneToCategory = new Dictionary<string, string>();
        }

        // Recreated on each Initialize, so RefreshCategorieScrollRects only reaches rows created
        // after the most recent call.
        horizontalScrollRects = new List<LoopHorizontalScrollRect>();

        //Create sections
        CreateCategoryObjects();

        float scrollHeight = 730;
        float padding = 50;

        // childCount counts every child of this transform, not only the rows just made. The bottom
        // offset is -(n*730 + (n-2)*50); for example, 5 children give -3650 - 150 = -3800.
        _ContentRectTransform.offsetMin = new Vector2(_ContentRectTransform.offsetMin.x, -transform.childCount * scrollHeight + (-padding * (transform.childCount - 2)));
    }

    public List<VoxelImageScriptable> GetAllImages()
    {
        // An AllCategoriesScriptable entry, when present, supplies the full image list; otherwise
        // the list comes from Categories.GetAllImages.
        CategoryScriptable allCategory = Categories.CategoryScriptables.FirstOrDefault(x => x is AllCategoriesScriptable);

        if (!allCategory)
            return Categories.GetAllImages();

        return allCategory.GetAllVoxelImagesList();
    }

    private void OnDestroy()
    {
        SceneToCategory = null;
    }

    /// <summary>
    /// Collects every IsNew image from the non-hidden categories into a category created at
    /// runtime. It fills the scene map from all categories, hidden ones included. The row is
    /// created before the category's images are shuffled.
    /// </summary>
    private void CreateNewCategory()
    {
        var scriptable = ScriptableObject.CreateInstance(typeof(CategoryScriptable)) as CategoryScriptable;
        scriptable.CategoryName = "NEW <color=#ff0000ff>!!!</color>";

        foreach (var categoryScriptable in Categories.CategoryScriptables)
        {
            FillSceneToCategory(categoryScriptable);
            if (categoryScriptable.IsHidden)
            {
                continue;
            }
            foreach (var voxelImageScriptable in categoryScriptable.GetVoxelImagesList())
            {
                if (voxelImageScriptable.IsNew)
                {
                    scriptable.AddScriptableAtBottom(voxelImageScriptable);
                }
            }
        }
        CreateCategory(scriptable);

        scriptable.ShuffleCategory();
    }

    /// <summary>
    /// Needs SceneToCategory to exist already. A scene that is already present keeps its first
    /// category: Dictionary.Add throws on a duplicate key, and the catch only logs it.
    /// </summary>
    static void FillSceneToCategory(CategoryScriptable categoryScriptable)
    {
        foreach (var voxelImageScriptable in categoryScriptable.GetVoxelImagesList())
        {
            try
            {
                SceneToCategory.Add(voxelImageScriptable.MainScene, categoryScriptable.CategoryName);
            }
            catch (Exception)
            {
                Debug.Log("Scene already added: " + voxelImageScriptable.MainScene);
            }
        }
    }

    List<Category> CreateCategoryObjects()
    {
        var categoryObjects = new List<Category>();
        foreach (var categoryScriptable in Categories.CategoryScriptables)
        {
            // A calendar period is shown only while DateTime.Now lies inside its date range; other
            // categories skip this check.
            if (categoryScriptable is CalendarPeriod)
            {
                var calendarPeriod = (CalendarPeriod)categoryScriptable;
                if (!calendarPeriod.IsInDate(DateTime.Now))
                {
                    continue;
                }
            }
            
            if (!ShowHiddenCategories && categoryScriptable.IsHidden)
            {
                continue;
            }

            var category = CreateCategory(categoryScriptable);
            categoryObjects.Add(category);
        }
        return categoryObjects;
    }

    private Category CreateCategory(CategoryScriptable categoryScriptable)
    {
        if (CategoryObjects == null)
            CategoryObjects = new List<Category>();

        var go = Instantiate(_CategoryPrefab);
        // SetParent keeps the world transform, which can change localScale, so the next line puts
        // back the prefab's own scale.
        go.transform.SetParent(transform);
        go.transform.localScale = _CategoryPrefab.transform.localScale;

        var hsr =go.GetComponent<LoopHorizontalScrollRect>();
        
        hsr.ParentScrollRect = ParentScrollRect;
        horizontalScrollRects.Add(hsr);
        // Calendar rows swap the cell prefab for _calendarPrefab. Last() is the row added just
        // above.
        if (categoryScriptable is CalendarPeriod )
        {
            horizontalScrollRects.Last().prefabSource.prefab = _calendarPrefab;
            horizontalScrollRects.Last().prefabSource.prefabName = _calendarPrefab.name;
        }

        var category = go.GetComponent<Category>();
        category.SetCategory(categoryScriptable.CategoryName, categoryScriptable);
        // CategoryObjects is created on first use and keeps growing across calls; it is never
        // cleared here.
        CategoryObjects.Add(category);
        return category;
    }
}
