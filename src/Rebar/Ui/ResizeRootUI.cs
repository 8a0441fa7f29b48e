/*
 * On start, measures the orthographic camera's visible area in world units and grows the root UI
 * by however much that area exceeds the root SizeBehavior's layout size.
 */
using UnityEngine;

namespace Rebar.Ui {
	public class ResizeRootUI : MonoBehaviour {

		public GameObject rootObject;

		void Start() {
			var camera = GetComponent<Camera>();
			float screenHeightWorld = camera.orthographicSize * 2;
			float screenWidthWorld = camera.aspect * screenHeightWorld;

			SizeBehavior ui = null;

			if(rootObject == null || (ui = rootObject.GetComponent<SizeBehavior>()) == null) {
				Debug.LogWarning("No UI object attached, so no sizing will be done. " +
					"To resize the UI, set Root Object to something with a Size Behavior component.");
			} else {
				// A screen smaller than the layout clamps to 0, so the UI is only ever grown, e.g.
				// a world width of 20 against a layout of 16 gives 4, while 12 gives 0.
				float deltaWidth = Mathf.Max(screenWidthWorld - ui.LayoutSize.x, 0F);
				float deltaHeight = Mathf.Max(screenHeightWorld - ui.LayoutSize.y, 0F);

				if(deltaWidth != 0F || deltaHeight != 0F) {
					SizeBehavior.ResizeAllComponents(rootObject, deltaWidth, deltaHeight, Vector2.zero);
				}
			}
		}
	}
}
