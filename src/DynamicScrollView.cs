/*
 * Recycles a small, fixed set of row views inside a vertical ScrollRect so that a long data list
 * shows only a window of rows at a time. Init sizes the content for all rows and subscribes to
 * scrolling. Each scroll event turns the content offset into a top row, and AdjustItems then
 * rebinds spare items to the rows that entered the window. Items place themselves through
 * getLocalPositionByIndex and draw through virtual hooks that subclasses override. The caller
 * builds the items and must call Init before scrolling.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class DynamicScrollView : MonoBehaviour
{

    /// <summary>
    /// item之间X轴间距
    /// </summary>
    [Range(0, 50)]
    public float cellWidthSpace;
    /// <summary>
    /// item之间Y轴间距
    /// </summary>
    [Range(0, 50)]
    public float cellHeightSpace;
    /// <summary>
    /// 物品item的宽度
    /// </summary>
    public float cellWidth = 200;
    /// <summary>
    /// 物品item的高度
    /// </summary>
    public float cellHeight = 200;

    /// <summary>
    /// 列表ScrollRect
    /// </summary>
    public ScrollRect scrollRect;
    /// <summary>
    /// 列表中容物content
    /// </summary>
    public RectTransform content;
    /// <summary>
    /// 物品预制
    /// </summary>
    public GameObject itemPrefab;
    /// <summary>
    /// 物品列表，用于管理复用的物品
    /// </summary>
    public List<DynamicScrollViewItem> items;

    /// <summary>
    /// 是否已经初始化过列表
    /// </summary>
    public bool isInit;

    /// <summary>
    /// 展示的物品数量
    /// </summary>
    [Range(0, 30)]
    public int viewCount = 5;
    /// <summary>
    /// 数据的总数量
    /// </summary>
    [HideInInspector]
    public int dataCount = 20;

    /// <summary>
    /// 当前起始的数据index
    /// </summary>
    int currentIndex = -1;

    /// <summary>
    /// 初始化列表
    /// </summary>
    /// <param name="_items">列表中需要展示的物品，生成逻辑由物品对象处理</param>
    /// <param name="_dataCount">数据总量</param>
    public void Init(List<DynamicScrollViewItem> _items,int _dataCount)
    {
        // Resetting to -1 makes the next scroll event rebuild the window even if its top row
        // matches the old one.
        currentIndex = -1;
        dataCount = _dataCount;

        // The height covers every row plus the gaps between them, e.g. 20 rows of 200 with 10
        // spacing give 4000 + 190 = 4190.
        content.sizeDelta = new Vector2(content.sizeDelta.x, (cellHeight * dataCount  + cellHeightSpace * (dataCount - 1)));
        items = _items;
        // Clearing the listeners first keeps a repeated Init from subscribing twice.
        scrollRect.onValueChanged.RemoveAllListeners();
        scrollRect.onValueChanged.AddListener(this.onValueChanged);
        isInit = true;
    }

    /// <summary>
    /// Refreshes each item's contents in place while positions and currentIndex stay as they are,
    /// so rows are only rebound on the next scroll that changes the top row.
    /// </summary>
    public void ManualUpdateItems(int _dataCount)
    {
        dataCount = _dataCount;
        content.sizeDelta = new Vector2(content.sizeDelta.x, (cellHeight * dataCount + cellHeightSpace * (dataCount - 1)));
        items.ForEach(s =>
        {
            s.UpdateItemData();
        });
    }

    /// <summary>
    /// ScrollRect监听滚动事件委托
    /// </summary>
    /// <param name="vt2"></param>
    void onValueChanged(Vector2 vt2)
    {
        int firstIndex = getCurScrollPerLineIndex();//取当前滚动位置对应倍数 = 与对应数据Index

        if (firstIndex == currentIndex)
        {
            return;
        }

        AdjustItems(firstIndex);

    }

    /// <summary>
    /// 调整物品到起始下标值
    /// </summary>
    void AdjustItems(int _startIndex)
    {
        // Window of rows to show, e.g. start 3 with viewCount 5 covers rows 3 to 7, then clamped
        // to the data range; an overscrolled start counts from row 0.
        int _endIndex = Mathf.Max(_startIndex, 0) + (viewCount - 1);

        if (_startIndex < 0)
        {
            _startIndex = 0;
        }

        if (_endIndex >= dataCount)
        {
            _endIndex = dataCount - 1;
        }


        // Each item that already shows a row in the window is removed from this copy, and whatever
        // remains is free for reuse.
        List<DynamicScrollViewItem> curTempPool = new List<DynamicScrollViewItem>(items);
        List<int> curTempItemIndexs = new List<int>();
        
        //将已经存在的item从缓存池中去掉剩下的就是需要调整的item
        for (int i = _startIndex; i <= _endIndex; i++)
        {
            int tempIndex = curTempPool.FindIndex(s => s.dataIndex == i);
            if (tempIndex == -1)
            {
                curTempItemIndexs.Add(i);
            }
            else
            {
                curTempPool.RemoveAt(tempIndex);
            }
        }

        // With too few spares it returns before currentIndex changes, so a later scroll event
        // tries again.
        if (curTempPool.Count < curTempItemIndexs.Count)
        {
            Debug.LogError("error");
            return;
        }


        if (curTempItemIndexs.Count > 0)
        {
            for (int i = 0; i < curTempItemIndexs.Count; i++)
            {
                int itemDataIndex = curTempItemIndexs[i];
                // Spares are taken from the end of the list. With items showing rows 0 to 4 in
                // order and a new start of 2, rows 2 to 4 match, the row 1 item moves to row 5 and
                // the row 0 item moves to row 6.
                DynamicScrollViewItem item = curTempPool[curTempPool.Count - 1];
                curTempPool.RemoveAt(curTempPool.Count - 1);
                item.UpdateItem(itemDataIndex);
            }
        }

        currentIndex = _startIndex;

    }

    /// <summary>
    /// 获取当前滚动位置最上方行数
    /// </summary>
    /// <returns></returns>
    int getCurScrollPerLineIndex()
    {
        // An offset of 630 with a pitch of 210 gives row 3, and a small overscroll such as -5
        // floors to -1, which AdjustItems clamps to 0.
        int i = Mathf.FloorToInt(content.anchoredPosition.y / (cellHeight + cellHeightSpace));

        return i;
    }

    /// <summary>
    /// 根据数据的index获取需要存放的位置
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public Vector3 getLocalPositionByIndex(int index)
    {
        float x = 0;
        float y = 0;
        float z = 0;
        x = 0;
        // Rows go downward from the content's local origin, e.g. row 3 with a pitch of 210 sits at
        // y = -630.
        y = -1 * index * (cellHeight + cellHeightSpace);

        Vector3 pos = new Vector3(x, y, z);
        return pos;
    }

    public void SelectItem()
    {
        if (items == null || items.Count == 0)
        {
            return;
        }

        items.ForEach(s =>
        {
            s.SeleteItem();
        });
    }

    /// <summary>
    /// Returns null when no item is currently bound to that data index.
    /// </summary>
    public DynamicScrollViewItem GetItemByDataIndex(int _index)
    {
        if (items == null || items.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].dataIndex == _index)
                return items[i];
        }

        return null;
    }
}


public class DynamicScrollViewItem
{
    public GameObject itemObj;
    private DynamicScrollView scrollView;

    public int dataIndex;


    public DynamicScrollViewItem(DynamicScrollView _scrollView, string _path, int _index)
    {
        scrollView = _scrollView;
        itemObj = GameObject.Instantiate(Resources.Load(_path)) as GameObject;
        itemObj.transform.SetParent(_scrollView.content.transform);
        itemObj.transform.localScale = Vector3.one;
        Init();
        // Setting -1 first keeps UpdateItem's same-index check from skipping the first binding
        // when the index is 0, the field's default.
        dataIndex = -1;
        UpdateItem(_index);
    }

    public void UpdateItem(int _index)
    {
        // Rebinding to the row already shown does nothing, so UpdateItemData runs only on a real
        // change.
        if (_index == dataIndex)
        {
            return;
        }

        if (!itemObj.activeSelf)
        {
            itemObj.SetActive(true);
        }

        dataIndex = _index;

        itemObj.transform.localPosition = scrollView.getLocalPositionByIndex(dataIndex);

        itemObj.name = string.Format("item_{0}", dataIndex);

        UpdateItemData();
    }

    public virtual void Init()
    {

    }

    public virtual void UpdateItemData()
    {
    }

    public virtual void SeleteItem()
    {

    }
}
