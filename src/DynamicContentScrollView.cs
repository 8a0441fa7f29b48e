/*
 * Fills a horizontal scroll area with one cell per item from the subclass's Items. Start hides the
 * default prototype and calls Repopulate. Repopulate destroys the old cells, clones a prototype
 * per item side by side, widens the content parent and sets the scroll page count. SaveGame,
 * Belvaren and OtherContext are copied into each new cell, and are pushed again to existing cells
 * whenever they are set.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Ui;

public abstract class DynamicContentScrollView : MonoBehaviour, IResizable
{
	public DynamicContentItem DefaultPrototypeContentItem;
	public SizeBehavior ContentParent;
	protected Vector2 DeltaSize;

	private DynamicContentItem[] contentItems;

	public ScrollController ScrollView;
	private int initialScrollViewPageCount;

	// The star of the show. Supply a list of work items
	protected abstract object[] Items { get; }

	void IResizable.Resize(Vector2 deltaSize, Vector2 deltaPosition)
	{
		// Deltas add up across calls, so DeltaSize holds the total resize since creation.
		DeltaSize += deltaSize;
	}

	private SaveGame saveGame;
	private Belvaren belvaren;
	private Dictionary<string, object> otherContext;

	public SaveGame SaveGame { get { return saveGame; } set { saveGame = value; if (contentItems != null) { foreach (var item in contentItems) { item.SaveGame = value; } } } }
	/// <summary>
	/// Falls back to the global Belvaren instance on first read and caches it in the field.
	/// </summary>
	public Belvaren Belvaren { get { if (belvaren == null) { belvaren = global::Belvaren.Instance; } return belvaren; } set { belvaren = value; if (contentItems != null) { foreach (var item in contentItems) { item.Belvaren = value; } } } }
	public Dictionary<string, object> OtherContext { get { return otherContext; } set { otherContext = value; if (contentItems != null) { foreach (var item in contentItems) { item.OtherContext = value; } } } }

	protected virtual void Awake()
	{
		if(ScrollView == null)
		{
			ScrollView = GetComponent<ScrollController>();
		}
		// The page count set in the scene is remembered: zero selects the measuring layout in
		// Repopulate, and any other value is used as a base count.
		initialScrollViewPageCount = ScrollView.PageCountX;
	}

	protected virtual void Start()
	{
		DefaultPrototypeContentItem.gameObject.SetActive(false);

		if(contentItems == null)
		{
			Repopulate();
		}
	}

	protected virtual DynamicContentItem GetPrototypeForItem(object item)
	{
		return null;
	}

	protected void Repopulate()
	{
		var itemList = Items;
		var oldContentItems = contentItems;

		// A new array is made only when the item count changes; otherwise the old array is reused,
		// cleared below and refilled.
		if (contentItems == null || oldContentItems.Length != itemList.Length)
		{
			contentItems = new DynamicContentItem[itemList.Length];
		}

		// Destroy any old item and clear out our old item reference

		if (oldContentItems != null)
		{
			foreach (DynamicContentItem i in oldContentItems)
			{
				Destroy(i.gameObject);
			}
			System.Array.Clear(oldContentItems, 0, oldContentItems.Length);
		}

		float offset = 0;

		for(int i = 0; i < itemList.Length; ++i)
		{
			// Subclasses may choose a prototype per item, and null means the default one.
			var prototype = GetPrototypeForItem(itemList[i]);
			if(prototype == null)
			{
				prototype = DefaultPrototypeContentItem;
			}

			var contentItem = CreateContentItem(prototype, itemList[i], offset);
			var sizeBehavior = contentItem.GetComponent<SizeBehavior>();
			// Each cell is placed at the running sum of the earlier widths. For example, widths 3,
			// 3 and 4 give x offsets 0, 3 and 6 and a total of 10.
			offset += sizeBehavior.LayoutSize.x;


			contentItems[i] = contentItem;
		}

		// Lay out the items
		float totalSize = offset;

		ContentParent.Size = ContentParent.LayoutSize + Vector2.right * totalSize;

		// Always update the scrollview regardless
		ScrollView.SetTargetPageX(0, false);
		if(ScrollView.PagingEnabled)
		{
			ScrollView.PageCountX = itemList.Length;
		}
		else if (initialScrollViewPageCount == 0)
		{
			var sv = ScrollView.GetComponent<SizeBehavior>();
			// These are right edges in world x: the position plus the part of the width that lies
			// right of the anchor.
			float contentRect = 
				ContentParent.transform.position.x + (1 - ContentParent.Anchor.x) * ContentParent.Size.x,
				scrollViewRect = 
				ScrollView.transform.position.x + sv.Size.x * (1 - sv.Anchor.x);

			if (contentRect < scrollViewRect)
			{
				// catches the case where [0,0] isn't tied to the upper left corner of the screen
				ScrollView.PageCountX = 0;

				// Content narrower than the view is centred by moving each cell half the gap, so a
				// gap of 4 shifts the cells by 2.
				var offsetSum = (scrollViewRect - contentRect) / 2;
				foreach (var contentItem in contentItems)
				{
					contentItem.transform.Translate(offsetSum, 0, 0);
				}

				ContentParent.Size += DeltaSize / 2;
			}
			else
			{
				// Overflow is rounded up to a page count: an overflow of 2.3 gives ceil(2.8) = 3,
				// and exact fit gives ceil(0.5) = 1.
				ScrollView.PageCountX = Mathf.CeilToInt( Mathf.Max(contentRect - scrollViewRect, -0.5f) + 0.5f );
			}
		}
		else
		{
			// A preset count is extended by the total content width, rounded up.
			ScrollView.PageCountX = initialScrollViewPageCount + Mathf.CeilToInt(totalSize);
		}
	}

	protected virtual DynamicContentItem CreateContentItem(DynamicContentItem prototype, object item, float offset)
	{
		var gameObject = (GameObject)GameObject.Instantiate(prototype.gameObject);
		var contentItem = gameObject.GetComponent<DynamicContentItem>();
		contentItem.gameObject.SetActive(true);
		contentItem.transform.SetParent(ContentParent.transform);

		contentItem.transform.localPosition = prototype.transform.localPosition + Vector3.right * offset;
		// Reads the fields, not the Belvaren property, so cells get null until the property has
		// been read or set.
		contentItem.SaveGame = saveGame;
		contentItem.Belvaren = belvaren;
		contentItem.OtherContext = otherContext;
		contentItem.SetItem(item);
		return contentItem;
	}

	public void ScrollItemToVisible(int itemIndex)
	{
		if (contentItems == null)
		{
			// Builds the cells first if Start has not run yet, so their widths can be read.
			Repopulate();
		}

		if(ScrollView.PagingEnabled)
		{
			ScrollView.SetTargetPageX(itemIndex, false);
		}
		else
		{
			var offset = 0.0f;

			for(var i = 0; i < itemIndex; ++i)
			{
				offset += contentItems[i].GetComponent<SizeBehavior>().Size.x;
			}

			// Without paging, the scroll position is the sum of the preceding cells' widths,
			// clamped to the page count.
			ScrollView.CurrentPageX = Mathf.Min(ScrollView.PageCountX, offset);
		}
	}
}
