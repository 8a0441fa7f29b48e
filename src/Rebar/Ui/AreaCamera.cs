/*
 * Fits this object's Camera viewport onto the part of the main camera's view covered by the
 * SizeBehavior area, scaled by lossyScale, so the camera draws only that screen region. LateUpdate
 * recomputes the rect whenever position, area size or scale changes, and Start does it once. The
 * rect is clipped to the screen in viewport units. In play mode the transform is shifted by
 * positionOffset so the clipped view still lines up, and that shift is undone before each
 * recomputation.
 */
using UnityEngine;

namespace Rebar.Ui
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera), typeof(SizeBehavior))]
	public class AreaCamera : MonoBehaviour {

		Vector2 positionOffset;
		Vector2 setPosition;
		Vector2 setSize;
		Vector3 lastScale;

		void Start ()
		{
			UpdateCameraRect();
		}

		void LateUpdate() {
			if(!setPosition.Equals((Vector2)transform.position) || !setSize.Equals(Size()) ||
				lastScale != transform.lossyScale) {
				UpdateCameraRect();
			}
		}

		Vector2 Size()
		{
			if(Application.isPlaying) {
				// At runtime the live Size is used, while in the editor the LayoutSize is used.
				return GetComponent<SizeBehavior>().Size;
			}

			return GetComponent<SizeBehavior>().LayoutSize;
		}
		
		void UpdateCameraRect() {
			if(Camera.main == null) { return; }

			if(Application.isPlaying) {
				// Removes the previous shift first, so setPosition stores the unshifted position
				// that LateUpdate compares against.
				transform.position -= (Vector3)positionOffset;
			}

			lastScale = transform.lossyScale;

			float mainHeight = Camera.main.orthographicSize * 2f;
			float mainWidth = Camera.main.aspect * mainHeight;
			Vector2 mainSize = new Vector2(mainWidth, mainHeight);
			Vector2 halfMainSize = mainSize/2f;

			setPosition = transform.position;
			Vector2 cameraOffset = setPosition - (Vector2)Camera.main.transform.position;
			Vector2 newHalfSize = halfMainSize + cameraOffset;
			// The area's centre in main-viewport units; for example, an area centred on the main
			// camera gives (0.5, 0.5).
			Vector2 newPos = new Vector2(newHalfSize.x/mainSize.x, newHalfSize.y/mainSize.y);
			Vector2 mainOffset = new Vector2(newPos.x - 0.5f, newPos.y - 0.5f);

			Vector2 areaSize = setSize = Size();
			Vector2 areaScaleRatio
				= new Vector2(areaSize.x/mainSize.x * lastScale.x, areaSize.y/mainSize.y * lastScale.y);
			Vector2 availableSpace = new Vector2(1 - areaScaleRatio.x, 1 - areaScaleRatio.y);
			Vector2 edgeSpace = availableSpace/2f;
			GetComponent<SizeBehavior>().Anchor = new Vector2(0.5f, 0.5f);

			GetComponent<Camera>().orthographic = true;
			Vector2 rectPosition = edgeSpace + mainOffset;
			Rect newRect = new Rect(rectPosition.x, rectPosition.y, areaScaleRatio.x, areaScaleRatio.y);
			positionOffset = newRect.size;

			float xDir = 1;
			float yDir = 1;
			
			// Clips any part beyond the viewport edges, and the Dir values record which side was
			// cut.
			if(newRect.x < 0) {
				newRect.width += newRect.x;
				newRect.x = 0;
			} else if(newRect.xMax > 1) {
				float overflow = newRect.xMax - 1;
				newRect.width -= overflow;
				newRect.x = 1 - newRect.width;
				xDir = -1;
			}
			if(newRect.y < 0) {
				newRect.height += newRect.y;
				newRect.y = 0;
			} else if(newRect.yMax > 1) {
				float overflow = newRect.yMax - 1;
				newRect.height -= overflow;
				newRect.y = 1 - newRect.height;
				yDir = -1;
			}
			
			positionOffset -= newRect.size;

			// Converts the cut-off viewport fraction to half its world width, so the camera centre
			// moves toward the part still on screen.
			positionOffset.x *= mainWidth * 0.5f * xDir;
			positionOffset.y *= mainHeight * 0.5f * yDir;

			if(newRect.width <= 0 || newRect.height <= 0) {
				GetComponent<Camera>().enabled = false;
				positionOffset = Vector2.zero;
			} else {
				GetComponent<Camera>().enabled = true;
				// Matches the main camera's world units per screen pixel.
				GetComponent<Camera>().orthographicSize = newRect.height * mainHeight/2f;		// setting this line is actually critical for getting the proper camera behavior
				GetComponent<Camera>().rect = newRect;
				
				if(Application.isPlaying) {
					transform.position += (Vector3)positionOffset;
				}
			}
		}
	}
}
