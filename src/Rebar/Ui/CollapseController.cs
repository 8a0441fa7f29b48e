/*
 * Shows or hides a target object as a collapsible section and moves the later sections under the
 * same parent to close or open the gap. Setting Collapsed swaps which of the two buttons is
 * active, toggles the target, shifts every CollapseController with a higher Index by the target's
 * Height, and resizes the optional scroller to match.
 */
using UnityEngine;

namespace Rebar.Ui
{
    public class CollapsableGameObject : MonoBehaviour
    {
        public float Height;
    }

    public class CollapseController : MonoBehaviour
    {
        public int Index;

        public GameObject CollapseButton;
        public GameObject ExpandButton;

        public ScrollController Scroller;

        public CollapsableGameObject Target;

        private bool collapsed;

        public bool Collapsed
        {
            get { return this.collapsed; }
            set
            {
                if (collapsed == value)
                {
                    return;
                }

                this.collapsed = value;
                CollapseButton.SetActive(!collapsed);
                ExpandButton.SetActive(collapsed);

                Target.gameObject.SetActive(!collapsed);
                // Negative when collapsing: with Height 2, heightChange is -2, so Vector3.down *
                // -2 moves later sections up by 2 units and PageCountY drops by 2.
                float heightChange = this.Target.Height * (collapsed ? -1 : 1);

                CollapseController[] controllers = this.transform.parent.gameObject.GetComponentsInChildren<CollapseController>();
                foreach (CollapseController controller in controllers)
                {
                    if (controller.Index > this.Index)
                    {
                        controller.transform.position += (Vector3.down * heightChange);
                    }
                }

                if (this.Scroller != null)
                {
                    this.Scroller.PageCountY += Mathf.RoundToInt(heightChange);
                    // Keeps the current page within the changed page count.
                    this.Scroller.CurrentPageY = Mathf.Min(this.Scroller.CurrentPageY, (float)this.Scroller.PageCountY);
                }
            }
        }

        private void Collapse()
        {
            this.Collapsed = true;
        }

        private void Expand()
        {
            this.Collapsed = false;
        }
    }
}
