// Stand-in for the LoopScrollRect plug-in (LoopScrollRect, LoopVerticalScrollRect, LoopHorizontalScrollRect,
// NestedLoopVerticalScrollRect; plug-in not available here). Nothing scrolls or recycles: RefillCells builds
// one cell per index from the prefab under `content` and sends it ScrollCellIndex(index).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    [Serializable]
    public class LoopScrollPrefabSource
    {
        public GameObject prefab;
        public string prefabName;
        public int poolSize = 5;
    }

    public abstract class LoopScrollRect : MonoBehaviour
    {
        public LoopScrollPrefabSource prefabSource = new LoopScrollPrefabSource();
        public int totalCount;
        public RectTransform content;
        public ScrollRect ParentScrollRect;

        readonly List<GameObject> cells = new List<GameObject>();

        /// <summary>Destroys the cells built before, then builds totalCount cells and indexes them in order.</summary>
        public void RefillCells()
        {
            foreach (GameObject cell in cells)
                if (cell != null) Destroy(cell);
            cells.Clear();
            if (prefabSource.prefab == null) return;
            Transform parent = content != null ? content : transform;
            for (int i = 0; i < totalCount; i++)
            {
                GameObject cell = Instantiate(prefabSource.prefab);
                cell.transform.SetParent(parent, false);
                cell.SetActive(true);
                cells.Add(cell);
                cell.SendMessage("ScrollCellIndex", i);
            }
        }

        /// <summary>Sends every existing cell its index again.</summary>
        public void RefreshCells()
        {
            for (int i = 0; i < cells.Count; i++)
                if (cells[i] != null) cells[i].SendMessage("ScrollCellIndex", i);
        }
    }

    public class LoopVerticalScrollRect : LoopScrollRect
    {
    }

    public class LoopHorizontalScrollRect : LoopScrollRect
    {
    }

    public class NestedLoopVerticalScrollRect : LoopVerticalScrollRect
    {
        public bool UseVerticalNormalizedPosition;
    }
}
