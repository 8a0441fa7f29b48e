/*
 * On Start, passes this object's SizeBehavior to its parent's SizeBehavior for resizing; skipped
 * without a parent or parent component.
 */
using UnityEngine;

namespace Rebar.Ui
{
	[RequireComponent(typeof(SizeBehavior))]
	public class ResizePrefab : MonoBehaviour
	{
		void Start()
		{
			if (this.transform.parent == null) return;

			SizeBehavior parent = this.transform.parent.GetComponent<SizeBehavior>( );
			if (parent != null) 
			{
				parent.ResizeChild( this.GetComponent<SizeBehavior>( ) );
			}
		}
	}
}
