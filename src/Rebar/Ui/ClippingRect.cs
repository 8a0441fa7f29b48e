/*
 * Renders the layers in ClippingLayers through this object's camera into a RenderTexture, which is
 * shown as the main texture of this object's renderer. ResetCamera sizes the camera and the object
 * to ClippingSize, and it replaces the texture only when the pixel size changes. The camera is
 * switched off while the renderer is invisible.
 */
using UnityEngine;

namespace Rebar.Ui
{
	[ExecuteInEditMode]
	public class ClippingRect : MonoBehaviour {

		public bool DisableRenderOnInvisible = true;

		public LayerMask ClippingLayers;
		public Vector2 ClippingSize;
		public bool Transparent;

		RenderTexture texture;
		bool reenableOnVisible;
		bool doClear;

		public void ResetCamera()
		{
			GetComponent<Camera>().orthographicSize = ClippingSize.y/2f;
			GetComponent<Camera>().cullingMask = ClippingLayers;
			GetComponent<Camera>().aspect = ClippingSize.x/ClippingSize.y;

			transform.localScale = ClippingSize;;
			
			Material material = GetComponent<Renderer>().sharedMaterial;
			if(material == null) {
				material = new Material(Shader.Find("Sprites/Default"));
				GetComponent<Renderer>().material = material;
			}

			RenderTexture existing = GetComponent<Renderer>().sharedMaterial.mainTexture as RenderTexture;
			// Uses 100 pixels per unit, so a ClippingSize of (2.5,1) gives a 250x100 texture.
			int newWidth = (int)(ClippingSize.x * 100f);
			int newHeight = (int)(ClippingSize.y * 100f);
			if(existing == null || existing.width != newWidth || existing.height != newHeight) {
				if(existing) {
					Destroy(existing);
				}
				texture = new RenderTexture(newWidth, newHeight, 0);
				string layersString = "Clipping Rect [";
				bool firstLayer = true;
				int maskValue = ClippingLayers.value;
				int layer = 0;
				// Builds the texture name from the set bits; for example, mask 5 names layers 0
				// and 2.
				while(maskValue > 0) {
					if((maskValue & 0x1) == 1) {
						if(!firstLayer) {
							layersString += ", ";
						}
						layersString += LayerMask.LayerToName(layer);
						firstLayer = false;
					}
					maskValue = maskValue >> 1;
					layer++;
				}
				layersString += "]";
				texture.name = layersString;
				material.mainTexture = texture;
				GetComponent<Camera>().targetTexture = texture;
				// A new texture gets a single clear before its first render.
				doClear = true;
			}
		}

		void OnDestroy()
		{
			if(texture != null) {
				if(Application.isPlaying) {
					// Destroy is used in play mode, and DestroyImmediate is used in edit mode.
					Destroy(texture);
				} else {
					DestroyImmediate(texture);
				}
			}
		}

		void Start() {
			ResetCamera();
		}

		void OnBecameVisible() {
			// Re-enables the camera only if OnBecameInvisible turned it off.
			if(reenableOnVisible) {
				reenableOnVisible = false;
				GetComponent<Camera>().enabled = true;
			}
		}

		void OnBecameInvisible() {
			if(DisableRenderOnInvisible) {
				reenableOnVisible = true;
				GetComponent<Camera>().enabled = false;
			}
		}

		void OnPreRender() {
			if(Transparent || doClear) {
				doClear = false;
				// Clears colour and depth to transparent, so a Transparent camera starts every
				// frame empty.
				GL.Clear(true, true, Color.clear);
			}
		}
	}
}
