/*
 * Places its object at a scroll location measured in pages, times the controller's page size, plus
 * an offset taken at Awake and shifted by each resize; when OffsetAtStartIsZero is false the
 * offset stays zero.
 */
using UnityEngine;

namespace Rebar.Ui {

	public class ScrollableGameObject : MonoBehaviour, IScrollable, IResizable {

		public bool OffsetAtStartIsZero;

		private Vector2 offset;

		void IResizable.Resize(Vector2 deltaSize, Vector2 deltaPosition) {
			if (OffsetAtStartIsZero) { offset += deltaPosition; }
		}

		private void Awake() {
			if(OffsetAtStartIsZero) { offset = transform.localPosition; }
		}

		public virtual void SetScrollLocation(ScrollController scrollController, float x, float y) {
			// x is negated so that scrolling right moves the content left.
			transform.localPosition = new Vector2(-x * scrollController.PageWidth, y * scrollController.PageHeight)
					+ this.offset;
		}

	}

}
