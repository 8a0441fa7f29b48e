/*
 * A hit test for an area drawn by a 3D camera. After a 2D bounds check it raycasts through
 * Camera3D into the physics scene and returns the Control, if any, on the hit object.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public class Size3D : SizeBehavior
	{
		public Camera Camera3D		= null;

		#region SizeBehavior

		protected override Control HitTest (ConcreteTouch touch, ref LayerInfo bestSortingLayer)
		{
			Renderer myRenderer = this.GetComponent<Renderer>( );
			if (myRenderer != null)
			{
				LayerInfo myLayerInfo = GetLayerInfo( this.GetComponent<Renderer>() );
				// This object loses when its layer ID is lower than the best found so far, or
				// equal with an order that is not higher.
				if (myLayerInfo.layerID < bestSortingLayer.layerID || (myLayerInfo.layerID == bestSortingLayer.layerID && myLayerInfo.orderInLayer <= bestSortingLayer.orderInLayer))
				{
					return null;
				}
			}

			Control foundControl = null;
			
			Vector2 relative = touch.GetPositionInObject( this.gameObject );
			//check bounds
			if (relative.x >= -this.anchor.x * this.currentSize.x && relative.y >= -this.anchor.y * this.currentSize.y && relative.x <= (1f - this.anchor.x) * this.currentSize.x && relative.y <= (1f - this.anchor.y) * this.currentSize.y)
			{
				RaycastHit hit;
				Vector3 worldPos = transform.TransformPoint( relative.x, relative.y, 0 );
				// The local point goes through world space to Camera3D's screen space, so the ray
				// starts where that point appears on screen.
				if (Physics.Raycast( Camera3D.ScreenPointToRay( Camera3D.WorldToScreenPoint( worldPos ) ), out hit ))
				{
					foundControl = hit.transform.GetComponent<Control>( );
					if (foundControl != null)
					{
						bestSortingLayer = GetLayerInfo( myRenderer );
					}
				}
			}
			
			return foundControl;
		}
		
		#endregion
	}
}
