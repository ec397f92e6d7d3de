/*
 * Builds VoxelImageScriptable entries and categories in memory and checks how CategoryScriptable
 * reorders, replaces, filters and appends its entries. Several assertions hold on to list
 * references to show which operations change the category's own list and which replace it with
 * another list or a copy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// CategoryScriptable operations.
public class CategoryScriptableTests
{
    /// <summary>
    /// Entries with IsBuyable false are the free ones in the shuffle test. isNew and hidden set the
    /// flags that the filtering tests rely on.
    /// </summary>
    static VoxelImageScriptable Img(string name, bool buyable = true, bool isNew = false, bool hidden = false)
    {
        var img = ScriptableObject.CreateInstance<VoxelImageScriptable>();
        img.name = name;
        img.IsBuyable = buyable;
        img.IsNew = isNew;
        img.IsHidden = hidden;
        return img;
    }

    static T Cat<T>(params VoxelImageScriptable[] items) where T : CategoryScriptable
    {
        var cat = ScriptableObject.CreateInstance<T>();
        cat.SetCategory("c", items.ToList());
        return cat;
    }

    // Up to five free entries go to the top (all of them when fewer); nothing is lost or doubled.
    [Theory]
    [InlineData(3, 40)]
    [InlineData(6, 40)]
    public void Shuffle_PutsUpToFiveFreeEntriesFirst(int free, int paid)
    {
        Fresh.World();
        // Free entries are appended after all 40 paid ones, so the shuffle has to move them to the
        // top to pass.
        var items = Enumerable.Range(0, paid).Select(i => Img("p" + i))
            .Concat(Enumerable.Range(0, free).Select(i => Img("f" + i, buyable: false))).ToArray();
        var cat = Cat<CategoryScriptable>(items);

        cat.ShuffleCategory();

        var list = cat.GetAllVoxelImagesList();
        // With 3 free entries the first 3 must be free; with 6, only the first 5 are checked,
        // because one free entry may land further down.
        Assert.All(list.Take(System.Math.Min(free, 5)), x => Assert.False(x.IsBuyable));
        // Sorting both sides by name proves the shuffle neither lost nor doubled an entry.
        Assert.Equal(items.OrderBy(x => x.name), list.OrderBy(x => x.name));
    }

    [Fact]
    public void SetCategory_ReplacesContentsInTheSameListKeepingDuplicates()
    {
        Fresh.World();
        VoxelImageScriptable a = Img("a"), b = Img("b");
        var cat = Cat<NotSetCategoryScriptable>(Img("old"));
        // The reference is taken before SetCategory so it can show that the same list object is
        // refilled in place.
        var held = cat.GetAllVoxelImagesList();

        cat.SetCategory("named", new List<VoxelImageScriptable> { a, a, b });

        Assert.Equal("named", cat.CategoryName);
        Assert.Same(held, cat.GetAllVoxelImagesList());
        Assert.Equal(new[] { a, a, b }, held);
    }

    [Fact]
    public void AddNewToCategory_AppendsOnlyMissingEntries_AlsoToAnEmptyCategory()
    {
        Fresh.World();
        VoxelImageScriptable a = Img("a"), b = Img("b"), c = Img("c");
        // A freshly created category that never had SetCategory called shows that appending works
        // from the empty state.
        var cat = ScriptableObject.CreateInstance<CategoryScriptable>();

        cat.AddNewToCategory(new List<VoxelImageScriptable> { a, b });
        // a and b are already present and c appears twice in the input, so only the first c is
        // appended, giving a, b, c.
        cat.AddNewToCategory(new List<VoxelImageScriptable> { b, c, a, c });

        Assert.Equal(new[] { a, b, c }, cat.GetAllVoxelImagesList());
    }

    [Fact]
    public void RecreateCategory_EmptiesTheOldListAndSharesTheCallersList()
    {
        Fresh.World();
        VoxelImageScriptable a = Img("a"), b = Img("b");
        var cat = Cat<CategoryScriptable>(a);
        var old = cat.GetAllVoxelImagesList();
        var given = new List<VoxelImageScriptable> { b, b };

        cat.RecreateCategory(given);
        // The list is changed after the call; checking the category's list by reference proves the
        // category keeps the caller's list rather than a copy.
        given.Add(a);

        // The previous list object is emptied, so anyone still holding it sees no entries.
        Assert.Empty(old);
        Assert.Same(given, cat.GetAllVoxelImagesList());
    }

    [Fact]
    public void RecreateCategoryNoDoubles_KeepsFirstOccurrencesInOrder()
    {
        Fresh.World();
        VoxelImageScriptable a = Img("a"), b = Img("b"), c = Img("c");
        var cat = Cat<CategoryScriptable>(c);

        // Duplicates are judged only within the new input: b, a, b, c, a becomes b, a, c, and the
        // c already in the category does not count.
        cat.RecreateCategoryNoDoubles(new List<VoxelImageScriptable> { b, a, b, c, a });

        Assert.Equal(new[] { b, a, c }, cat.GetAllVoxelImagesList());
    }

    [Fact]
    public void RemoveNotNew_KeepsOnlyNewEntriesInAFreshList()
    {
        Fresh.World();
        VoxelImageScriptable n1 = Img("n1", isNew: true), old = Img("old"), n2 = Img("n2", isNew: true, hidden: true);
        var cat = Cat<CategoryScriptable>(n1, old, n2);
        var before = cat.GetAllVoxelImagesList();

        cat.RemoveNotNewFromCategory();

        // n2 is hidden but new, so it stays; only IsNew decides which entries are kept.
        Assert.Equal(new[] { n1, n2 }, cat.GetAllVoxelImagesList());
        // The list held from before still has all three entries, so the filtered result is a new
        // list.
        Assert.Equal(new[] { n1, old, n2 }, before);
    }

    // Hidden entries stay out of GetVoxelImagesList (a copy) even with _ShowHidden set; the full list is live.
    [Fact]
    public void Lists_WithoutHiddenIsACopy_AllIncludesHiddenAndIsLive()
    {
        Fresh.World();
        VoxelImageScriptable shown = Img("shown"), hidden = Img("hidden", hidden: true);
        var cat = Cat<CategoryScriptable>(hidden, shown);
        EngineHost.SetField(cat, "_ShowHidden", true);

        var visible = cat.GetVoxelImagesList();
        // Adding to the returned list must not reach the category, as the next assertion shows.
        visible.Add(Img("extra"));

        Assert.Equal(new[] { shown }, cat.GetVoxelImagesList());
        Assert.Equal(new[] { hidden, shown }, cat.GetAllVoxelImagesList());
        // Index 0 refers to the full list, hidden entries included.
        Assert.Same(hidden, cat.GetScriptableVoxel(0));
    }

    [Fact]
    public void AddAtBottom_SkipsPlaceholderInAnyCaseAndNull_KeepsDuplicates()
    {
        Fresh.World();
        var a = Img("a");
        var cat = ScriptableObject.CreateInstance<CategoryScriptable>();

        cat.AddScriptableAtBottom(a);
        // An entry named "PlaceHolder" is dropped, and so is null; appending a a second time keeps
        // the duplicate.
        cat.AddScriptableAtBottom(Img("PlaceHolder"));
        cat.AddScriptableAtBottom(null);
        cat.AddScriptableAtBottom(a);

        Assert.Equal(new[] { a, a }, cat.GetAllVoxelImagesList());
    }
}
