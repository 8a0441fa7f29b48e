using System;
using System.Collections.Generic;

using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Scrolls its IScrollables (those under its object, plus any added with AddScrollable) by
    /// dragging or towards a target page. Positions are in pages of PageWidth by PageHeight and run
    /// from 0 to the page count, or to the last page when PagingEnabled snaps to whole pages.
    /// </summary>
    public class ScrollController : Control
    {
        public float PageWidth = 1;
        public float PageHeight = 1;
        public int PageCountX;
        public int PageCountY;
        public bool PagingEnabled;

        /// <summary>How fast an animated scroll closes in on its target (share of the distance per second).</summary>
        public float ScrollSpeed = 8;

        /// <summary>Raised when the page under the scroll position (rounded) changes.</summary>
        public event EventHandler<CurrentPageChangeEventArgs> CurrentPageChange;

        private readonly List<IScrollable> scrollables = new List<IScrollable>();
        private Vector2 current;
        private Vector2 target;
        private bool dragging;
        private Vector2 lastApplied;
        private int pageIndexX;
        private int pageIndexY;

        public float CurrentPageX
        {
            get { return current.x; }
            set { current.x = target.x = value; Apply(false); }
        }

        public float CurrentPageY
        {
            get { return current.y; }
            set { current.y = target.y = value; Apply(false); }
        }

        public int CurrentPageIndexX
        {
            get { return Mathf.Clamp(Mathf.RoundToInt(current.x), 0, Mathf.Max(PageCountX - 1, 0)); }
        }

        public int CurrentPageIndexY
        {
            get { return Mathf.Clamp(Mathf.RoundToInt(current.y), 0, Mathf.Max(PageCountY - 1, 0)); }
        }

        /// <summary>Setting a target page goes there at once, as a first selection is set; SetTargetPageX(page, true) scrolls there.</summary>
        public int TargetPageX
        {
            get { return Mathf.RoundToInt(target.x); }
            set { SetTargetPageX(value); }
        }

        public int TargetPageY
        {
            get { return Mathf.RoundToInt(target.y); }
            set { SetTargetPageY(value); }
        }

        // Every caller passes true to scroll to the page over the next frames and false to jump
        // there at once (the locker room jumps to page 8, then scrolls back to 0 as its intro).
        public void SetTargetPageX(int page, bool animate = false)
        {
            target.x = Mathf.Clamp(page, 0, MaxX);
            if (!animate) CurrentPageX = target.x;
        }

        public void SetTargetPageY(int page, bool animate = false)
        {
            target.y = Mathf.Clamp(page, 0, MaxY);
            if (!animate) CurrentPageY = target.y;
        }

        public void AddScrollable(IScrollable scrollable)
        {
            if (!scrollables.Contains(scrollable))
            {
                scrollables.Add(scrollable);
                scrollable.SetScrollLocation(this, current.x, current.y);
            }
        }

        private float MaxX
        {
            get { return Mathf.Max(PagingEnabled ? PageCountX - 1 : PageCountX, 0); }
        }

        private float MaxY
        {
            get { return Mathf.Max(PagingEnabled ? PageCountY - 1 : PageCountY, 0); }
        }

        private void Awake()
        {
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(true))
            {
                IScrollable scrollable = behaviour as IScrollable;
                if (scrollable != null && !scrollables.Contains(scrollable))
                {
                    scrollables.Add(scrollable);
                }
            }
        }

        private void Start()
        {
            Apply(true);
        }

        private void Update()
        {
            if (dragging || current == target) return;
            current = Vector2.Lerp(current, target, Mathf.Min(1, Time.deltaTime * ScrollSpeed));
            if ((target - current).magnitude < 0.001f)
            {
                current = target;
            }
            Apply(false);
        }

        /// <summary>
        /// Clamps the position into range, moves the scrollables and reports a change of page.
        /// </summary>
        private void Apply(bool force)
        {
            current = new Vector2(Mathf.Clamp(current.x, 0, MaxX), Mathf.Clamp(current.y, 0, MaxY));
            target = new Vector2(Mathf.Clamp(target.x, 0, MaxX), Mathf.Clamp(target.y, 0, MaxY));
            if (!force && current == lastApplied) return;
            lastApplied = current;
            foreach (IScrollable scrollable in scrollables)
            {
                scrollable.SetScrollLocation(this, current.x, current.y);
            }

            int previousX = pageIndexX, previousY = pageIndexY;
            pageIndexX = CurrentPageIndexX;
            pageIndexY = CurrentPageIndexY;
            if ((previousX != pageIndexX || previousY != pageIndexY) && CurrentPageChange != null)
            {
                CurrentPageChange(this, new CurrentPageChangeEventArgs(previousX, previousY, pageIndexX, pageIndexY));
            }
        }

        protected override bool TouchBegan(ConcreteTouch touch)
        {
            dragging = true;
            return true;
        }

        protected override bool TouchMoved(ConcreteTouch touch)
        {
            if (!dragging) return false;
            // Content sits at (-x * PageWidth, y * PageHeight), so it follows the finger.
            Vector2 delta = touch.Position - touch.PreviousPosition;
            if (PageWidth != 0) current.x -= delta.x / PageWidth;
            if (PageHeight != 0) current.y += delta.y / PageHeight;
            Apply(false);
            target = current;
            return true;
        }

        protected override bool TouchEnded(ConcreteTouch touch)
        {
            TouchMoved(touch);
            return EndDrag();
        }

        protected override bool TouchCanceled(ConcreteTouch touch)
        {
            return EndDrag();
        }

        private bool EndDrag()
        {
            if (!dragging) return false;
            dragging = false;
            // With paging on, a released drag settles on the nearest whole page.
            target = PagingEnabled ? new Vector2(Mathf.Round(current.x), Mathf.Round(current.y)) : current;
            return true;
        }
    }
}
