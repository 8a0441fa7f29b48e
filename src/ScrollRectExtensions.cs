/*
 * Scrolls a ScrollRect so that a child of its content lines up with the viewport's top, middle or
 * bottom and its left, center or right. The child's rect is shifted into content coordinates. A
 * pixel offset from the content's start is then chosen per axis and divided by the scrollable
 * range to give a normalized position.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

	public static class ScrollRectExtensions
	{
//enum to be used as a mask
		public enum ScrollAlignment : int
		{
			/// <summary>
			/// Vertical choices use the low two bits and horizontal ones bits 2 and 3, so Top and
			/// Left are both 0 and one value carries both axes; the default Middle | Center is 5.
			/// </summary>
			Top = 0,
			Middle = 1,
			Bottom = 2,
			Left = 0,
			Center = 4,
			Right = 8,
		}

		private const int ScrollAlignmentVerticalMask =		3;
		private const int ScrollAlignmentHorizontalMask =	12;

		public static void ScrollChildToVisible(
		    this ScrollRect rect,
		    RectTransform childTransform,
		    [Optional, DefaultParameterValue(ScrollAlignment.Middle | ScrollAlignment.Center)] ScrollAlignment alignment)
		{
//width/height of the viewport to know if there is empty space
			var viewportRT = rect.viewport;
			Vector2 viewportSize;
			if(viewportRT)
			{
			    viewportSize = viewportRT.rect.size;
			}
			else
			{
			    viewportSize = rect.GetComponent<RectTransform>().rect.size;
			}

//content to move
			var contentRT = rect.content;
			Vector2 contentSize = contentRT.rect.size;

			var childRect = childTransform.rect;
			var childPosition = childTransform.anchoredPosition;
			Rect scroll = childRect;
//Add child position
			scroll.center += childPosition;
//(1, -1) to invert vertical axis
			Vector2 anchorMultiplier = new Vector2(1, -1);

			if(rect.horizontal)
			{
				// Example: 5 & 12 gives Center; a masked value of 12 matches no case and leaves
				// scrollX at 0, the left end.
				ScrollAlignment align = alignment & (ScrollAlignment)ScrollAlignmentHorizontalMask;

				float scrollX = 0;
				switch(align)
				{
					case ScrollAlignment.Left:
						scrollX = scroll.xMin * anchorMultiplier.x;
					break;
					case ScrollAlignment.Center:
						scrollX = scroll.center.x * anchorMultiplier.x - viewportSize.x * 0.5f;
					break;
					case ScrollAlignment.Right:
						scrollX = scroll.xMax * anchorMultiplier.x - viewportSize.x;
					break;
				}

				float contentWidth = contentSize.x - viewportSize.x;
				if(contentWidth > 0)
				{
					// Example: content 1000 wide, viewport 400, child centered at x 700 with
					// Center gives scrollX 500 over a range of 600, so 0.83. Content that fits the
					// viewport is left alone, which also avoids dividing by zero.
					rect.horizontalNormalizedPosition = Mathf.Clamp01(scrollX / contentWidth);
				}
			}

			if(rect.vertical)
			{
				ScrollAlignment align = alignment & (ScrollAlignment)ScrollAlignmentVerticalMask;

				float scrollY = 0;
				switch(align)
				{
					case ScrollAlignment.Top:
						scrollY = scroll.yMax * anchorMultiplier.y;
					break;
					case ScrollAlignment.Middle:
						scrollY = scroll.center.y * anchorMultiplier.y - viewportSize.y * 0.5f;
					break;
					case ScrollAlignment.Bottom:
						scrollY = scroll.yMin * anchorMultiplier.y - viewportSize.y;
					break;
				}

				float contentHeight = contentSize.y - viewportSize.y;
				if(contentHeight > 0)
				{
					// A verticalNormalizedPosition of 1 is the top, so the offset from the top is
					// inverted against the range.
					rect.verticalNormalizedPosition = Mathf.Clamp01((contentHeight - scrollY) / contentHeight);
				}
			}
		}
	}
