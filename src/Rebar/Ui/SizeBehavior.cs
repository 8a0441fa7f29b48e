using System.Collections.Generic;
using UnityEngine;
using System;

namespace Rebar.Ui
{
    /// <summary>
    /// This class behaves similarly to Apple's Autosizng Masks which you can see in the UILayout editor.
    /// </summary>
    public class SizeBehavior : MonoBehaviour, IResizable
    {
        /// <summary>
        /// These are the Autosizing flags.  They are intentionally named the same as iPhone Uniities autosizing flags.
        /// </summary>
        [Flags]
	    public enum AutosizeMask
        {
		    None = 0, // Not listed in Apple's autosizing flags, but useful to do nothing.
		    FlexibleLeftMargin = 1 << 0,
		    FlexibleWidth = 1 << 1,
		    FlexibleRightMargin = 1 << 2,
		    FlexibleTopMargin = 1 << 3,
		    FlexibleHeight = 1 << 4,
		    FlexibleBottomMargin = 1 << 5,
	    };

        // "Abstract" methods used by the nice setter implementation.
        private delegate void setter(float value);

        /// <summary>
        /// Since you can rotate control's you can't just use the autosizing mask in scenes.
        /// This enum let's the resizeChild function know how to munge the mask before
        /// resizing the object.
        /// </summary>
        enum RotationType
        {
            NotRotated = 0,
            Rotated90 = 1,
            Rotated180 = 2,
            Rotated270 = 3
        }

        /// <summary>
        /// If you need to reference the actual pixel size of the frame, 
        /// which is the size you specify in the uilayout editor, ignoring
        /// sizing from UILayoutManager objects above this SizeBehavior,
        /// this is the value you should be referencing.  
        /// 
        /// You typically use the layoutSize to set the initial size when
        /// setting the size
        /// </summary>
	    [SerializeField]
	    private Vector2 layoutSize;

        /// <summary>
        /// Specifies how this object is affected when a parent resize happens.
        /// </summary>
        [SerializeField]
        [Rebar.Util.BitMask (typeof(AutosizeMask))]
        private AutosizeMask autosizeMask;

        /// <summary>
        /// If you modify the size of any objects in the Awake call, awake will be called
        /// before the resize to apply the autosizing rules.  I added this flag
        /// to remember that case, so I'd use the size specified in the layout
        /// editor instead of the size at load.
        /// </summary>
        private bool InitialSizeApplied = false;

        /// <summary>
        /// This is the location of the origin in a percentage of the size.  The
        /// resizeChild method uses this value in it's calculations.
        /// </summary>
        [SerializeField]
        protected Vector2 anchor;

        /// <summary>
        /// Required for the ui design framework.
        /// </summary>
        public Vector2 LayoutSize
        {
            get { return this.layoutSize; }
            set { this.layoutSize = value; }
        }

        /// <summary>
        /// This is the size of the object.  Whenever you modify this size, then 
        /// the SizeBehaviors of child elements are adjusted based on the auotosizing
        /// mask of the child.
        /// 
        /// This basically is a more refined version of a matrix transformation, and
        /// uses a common pattern to do autosizing when controls are resized.
        /// </summary>
        public Vector2 Size
        {
            get { return this.currentSize; }
            // Assigning Size is turned into a delta from the current size, so children are re-laid
            // out by their masks. Assigning the current size changes nothing.
            set
            {
                if (!this.InitialSizeApplied)
                {
                    this.currentSize = this.layoutSize;
                    this.InitialSizeApplied = true;
                }
                this.Resize(value - this.currentSize, Vector2.zero);
            }
        }

        /// <summary>
        /// You can modify the anchor to be different than the default specified 
        /// by the editor.
        /// </summary>
        public Vector2 Anchor
        {
            get { return this.anchor; }
            set { this.anchor = value; }
        }

        /// <summary>
        /// These are the masks that get tested when you adjust the size.
        /// This mask describes how the child object responds to it's parents
        /// being resized.
        /// </summary>
        public AutosizeMask AutosizingMask
        {
            get { return this.autosizeMask; }
            set { this.autosizeMask = value; }
        }

        /// <summary>
        /// To force a layout refresh on a single behavior, you can call this method.
        /// </summary>
        /// <param name="childSize">Child size.</param>
	    public void ResizeChild(SizeBehavior childSize)
	    {
            // Passes the whole offset of the current size from the layout size. For a 100x50
            // layout now at 120x50, the child is adjusted as if the parent had just grown by (20,
            // 0).
            this.ResizeChild(childSize, this.currentSize - this.layoutSize);
        }

        /// <summary>
        /// Each name's index in the array becomes its rank for hit testing, so the array order must
        /// follow the sorting layer order. A repeated name keeps its last index.
        /// </summary>
        public static void UpdateLayerNames (string[] layerNames)
        {
            // Clearing first makes names dropped from the array stop resolving.
            layerNameToLayerOrder.Clear();

            for (int i = 0; i < layerNames.Length; i++)
            {
                layerNameToLayerOrder[layerNames[i]] = i;
                // "Default" is also stored under the empty name, so renderers that report an empty
                // sorting layer name rank as Default.
                if (layerNames[i].Equals("Default"))
                {
                    layerNameToLayerOrder[string.Empty] = i;
                }
            }
        }

        public struct LayerInfo
        {
            public int layerID;
            public int orderInLayer;
        }

        /// <summary>
        /// Shared by every instance and empty until UpdateLayerNames runs. Until then every lookup
        /// in GetLayerInfo logs an error.
        /// </summary>
        private static Dictionary<string, int> layerNameToLayerOrder = new Dictionary<string, int>();
        [SerializeField]
        private bool resizeChildren = true;
        
        /// <summary>
        /// This is the method that actually drives all of the sizing code.
        /// Applies the child's autosizing mask to move and resize it by the
        /// parent's size delta, then notifies every resizable component on the child.
        /// </summary>
        /// <param name="childSize">Child size.</param>
        /// <param name="delta">Delta.</param>
        public void ResizeChild(SizeBehavior childSize, Vector2 delta)
        {
            // A parent with resizeChildren off leaves its children untouched, and that includes
            // forced refreshes through the one-argument overload.
            if(childSize == null || resizeChildren == false)
                return;

            if (delta == Vector2.zero)
                return;

            AutosizeMask childAutosizeMask = childSize.autosizeMask;
            float childLayoutWidth = childSize.layoutSize.x;
            float childLayoutHeight = childSize.layoutSize.y;
            Transform childTransform = childSize.transform;
            float zRotation = childTransform.localEulerAngles.z;

            // localEulerAngles.z is reduced to quarter turns. For example, 270 gives 3, and 359
            // rounds to 4 and wraps to 0. The negative branch maps remainders such as -1 to 3,
            // because C# % keeps the sign of the dividend.
            int numsteps = Mathf.RoundToInt( zRotation / 90);
            numsteps = numsteps % 4;
            if (numsteps < 0)
            {
                numsteps += 4;
            }

            RotationType type = (RotationType)numsteps;

            // Only 90 and 270 degree turns swap the axes. A 180 degree turn keeps them but mirrors
            // the anchor.
            bool rotationTypeRequiresReversalOfHeightAndWidth = getRotationTypeRequiresReversalOfHeightAndWidth (type);

            // Masks as they relate to xAxis and yAxis sizes/
            AutosizeMask leftMarginMask = rotationTypeRequiresReversalOfHeightAndWidth ? AutosizeMask.FlexibleTopMargin : AutosizeMask.FlexibleLeftMargin;
            AutosizeMask widthMask = rotationTypeRequiresReversalOfHeightAndWidth ? AutosizeMask.FlexibleHeight : AutosizeMask.FlexibleWidth;
            AutosizeMask rightMarginMask = rotationTypeRequiresReversalOfHeightAndWidth ? AutosizeMask.FlexibleBottomMargin : AutosizeMask.FlexibleRightMargin;

            // The bottom margin lies on the low-coordinate side of the y axis, so it is passed to
            // ResizeAlongAxis as the low margin and the top as the high one.
            AutosizeMask bottomMarginMask = rotationTypeRequiresReversalOfHeightAndWidth ? AutosizeMask.FlexibleRightMargin : AutosizeMask.FlexibleBottomMargin;
            AutosizeMask heightMask = rotationTypeRequiresReversalOfHeightAndWidth ? AutosizeMask.FlexibleWidth : AutosizeMask.FlexibleHeight;
            AutosizeMask topMarginMask = rotationTypeRequiresReversalOfHeightAndWidth ? AutosizeMask.FlexibleLeftMargin : AutosizeMask.FlexibleTopMargin;


            // Switch the xAxis and yAxis enum literals if required.
            // This *has* to be in all enum literals.
            float positionX = rotationTypeRequiresReversalOfHeightAndWidth ? childTransform.localPosition.y : childTransform.localPosition.x;
            float positionY = rotationTypeRequiresReversalOfHeightAndWidth ? childTransform.localPosition.x : childTransform.localPosition.y;

            Vector2 childCurrentSize = childSize.InitialSizeApplied ? childSize.currentSize : new Vector2(childLayoutWidth, childLayoutHeight);
            float sequenceSizeX = rotationTypeRequiresReversalOfHeightAndWidth ? childCurrentSize.y : childCurrentSize.x;
            float sequenceSizeY = rotationTypeRequiresReversalOfHeightAndWidth ? childCurrentSize.x : childCurrentSize.y;


            // Each setter rewrites one component only, so z and the other axis are kept.
            setter positionXSetter = delegate (float position) {
                        Vector3 pos = childSize.transform.localPosition;
                        pos.x = position;
                        childSize.transform.localPosition = pos;
                    };

            setter positionYSetter = delegate (float position) {
                        Vector3 pos = childSize.transform.localPosition;
                        pos.y = position;
                        childSize.transform.localPosition = pos;
                    };

            // After the swap, each pass writes back to the same axis its position was read from.
            if(rotationTypeRequiresReversalOfHeightAndWidth)
            {
                setter temp = positionYSetter;
                positionYSetter = positionXSetter;
                positionXSetter = temp;
            }

            // Captured before both passes so the combined position change can be reported. The
            // cast drops z.
            Vector2 orig = childSize.transform.localPosition;
            // Each pass returns how much the child's size changed along it, or 0 when its size
            // flag is clear.
            float widthDelta = ResizeAlongAxis(rotationTypeRequiresReversalOfHeightAndWidth ? delta.y : delta.x, sequenceSizeX, this.currentSize.x - delta.x, this.anchor.x, 
                                                   childTransform.localScale.x, 
                                                   childSize.anchor.x, 
                                                   positionX, 
													!(AutosizeMask.None == (childAutosizeMask & widthMask)), 
													!(AutosizeMask.None == (childAutosizeMask & leftMarginMask)), 
													!(AutosizeMask.None == (childAutosizeMask & rightMarginMask)), 
													getRotationTypeRequiresReversalOfAnchor(type, true),
                                                   positionXSetter);

            float heightDelta = ResizeAlongAxis(rotationTypeRequiresReversalOfHeightAndWidth ? delta.x : delta.y, sequenceSizeY, this.currentSize.y - delta.y, this.anchor.y, 
                                                    childTransform.localScale.y, 
                                                    childSize.anchor.y, 
                                                    positionY,
													!(AutosizeMask.None == (childAutosizeMask & heightMask)), 
													!(AutosizeMask.None == (childAutosizeMask & bottomMarginMask)), 
													!(AutosizeMask.None == (childAutosizeMask & topMarginMask)), 
													getRotationTypeRequiresReversalOfAnchor(type, false),
                                                     positionYSetter);

            Vector2 deltaPosition = (Vector2)childSize.transform.localPosition - orig;

            // Components are notified only when the size or position actually changed.
            if (widthDelta != 0 || heightDelta != 0 || deltaPosition != Vector2.zero)
                ResizeAllComponents(childSize.gameObject, widthDelta, heightDelta, deltaPosition);
        }

        /// <summary>
        /// This calls the Resize method on all components that support it.
        /// </summary>
        /// <param name="child">Child.</param>
        /// <param name="dw">Dw.</param>
        /// <param name="dh">Dh.</param>
        /// <param name="deltaPosition">Delta position.</param>
        public static void ResizeAllComponents(GameObject child, float dw, float dh, Vector2 deltaPosition)
        {
            Vector2 delta = new Vector2(dw, dh);

            // This includes the child's own SizeBehavior, whose Resize then passes the change on
            // to its own children.
            MonoBehaviour[] components = child.GetComponents<MonoBehaviour>();

            foreach (MonoBehaviour component in components)
            {
                if (component is IResizable)
                {
                    ((IResizable)component).Resize(delta, deltaPosition);
                }
            }
        }

        private static bool getRotationTypeRequiresReversalOfHeightAndWidth (RotationType type)
        {
            // True for Rotated90 (1) and Rotated270 (3), the two values with the low bit set.
            return (((type & RotationType.Rotated90) == RotationType.Rotated90));
        }


        private static bool getRotationTypeRequiresReversalOfAnchor (RotationType type, bool horizontal)
        {
            // && binds tighter than ||. The result is true on both axes at 180, on the vertical
            // axis at 270, and on the horizontal axis at 90.
            return type == RotationType.Rotated180 || type == RotationType.Rotated270 && !horizontal || type == RotationType.Rotated90 && horizontal;
        }


        /// <summary>
        /// Resizes the largest amount possible in a specified dimension based on the FlexibleRightMargin,FlexibleWidth,FlexibleLeftMargin autosizing arguments
        /// and the direction of the resize and the anchor point of the resize.
        /// </summary>
        /// <returns>The resize.</returns>
        /// <param name="amount">Amount.</param>
        /// <param name="size">Size.</param>
        /// <param name="sequenceSize">Sequence size.</param>
        /// <param name="sequenceAnchor">Sequence anchor.</param>
        /// <param name="scale">Scale.</param>
        /// <param name="anchor">Anchor.</param>
        /// <param name="pos">Position.</param>
        /// <param name="adjustSize">If set to <c>true</c> adjust size.</param>
        /// <param name="adjustLowMargin">If set to <c>true</c> adjust low margin.</param>
        /// <param name="adjustHighMargin">If set to <c>true</c> adjust high margin.</param>
        /// <param name="reverseAnchor">If set to <c>true</c> the anchor is mirrored.</param>
        /// <param name="positionSetter">Position setter.</param>
        private float ResizeAlongAxis(float amount, float size, float sequenceSize, float sequenceAnchor, float scale, float anchor, float pos, bool adjustSize, bool adjustLowMargin, bool adjustHighMargin, bool reverseAnchor, setter positionSetter) {
            
            float startSize = size;

            // The mirrored anchor is only used to find the child's edges. It is flipped back
            // before the position is computed.
            if (reverseAnchor)
            {
                anchor = 1 - anchor;
            }

            if (adjustSize) {
                // A zero scale is treated as 1 so the child still covers a span.
                if (scale == 0) {
                    scale = 1;
                }
                float currentSequence = sequenceSize;
                // These are the child's edges in the parent's coordinates. With a negative scale,
                // high falls below low, so the two are swapped.
                float low = pos - (size * scale) * (anchor);
                float high = pos + (size * scale) * (1 - anchor);
                if (low > high) {
                    float temp = low;
                    low = high;
                    high = temp;
                }

                // currentSequence ends up as the part of the parent span that flexes: the parent
                // size minus any fixed margin. The parent's low edge lies at -sequenceSize *
                // sequenceAnchor.
                if (!adjustLowMargin) {
                    currentSequence -= (low + sequenceSize * sequenceAnchor);
                }
				
                if (!adjustHighMargin) {
                    currentSequence -= sequenceSize*(1 - sequenceAnchor) - high;
                }

                // The child grows by its share of the flexible span. Take a parent of 200 with
                // anchor 0 and a child 100 wide spanning 50..150. With only width flexible the
                // share is 100/100, so 20 of growth adds 20. With the left margin also flexible
                // the share is 100/150, adding about 13.3.
                float ratio = size / currentSequence;
                size += amount * ratio;
            }

            // With no size or margin flag set, nothing is written and the child keeps its local
            // position and size.
            if (adjustSize || adjustLowMargin || adjustHighMargin) {

                if (reverseAnchor)
                {
                    anchor = 1 - anchor;
                }

                // innerpos is measured from the parent's low edge, so it can be compared with the
                // margins directly.
                float innerpos = pos + sequenceSize * sequenceAnchor;



                // With the low margin fixed, the low edge stays put and the position moves by the
                // anchor's share of the growth. For example, anchor 0.5 and 20 more width moves it
                // by 10. Negative scales use anchor - 1 because the child is mirrored.
                if (!adjustLowMargin) {
                    if (scale > 0) {
                        innerpos += ((size - startSize) * scale) * (anchor);
                    } else {
                        innerpos += ((size - startSize)) * scale * (anchor - 1);
                    }
                } else if (!adjustHighMargin) {
                    // With the high margin fixed, the position moves by the whole parent growth,
                    // less the part of the growth that falls above the anchor.
                    if (scale > 0) {
                        innerpos -= ((size - startSize) * scale) * (1 - (anchor)) - amount;
                    } else {
                        innerpos -= ((size - startSize)) * scale * (-anchor) - amount;
                    }
                } else {
                    // With both margins flexible, the new free space is split in the old ratio of
                    // low margin to total margin. A child with margins of 30 and 70 keeps 30% of
                    // the free space below it.
                    float totalmargin = sequenceSize - startSize * scale;

                    float centmarg;
                    float low = Mathf.Min(innerpos - startSize * scale * anchor, innerpos + startSize * scale * (1 - anchor));
                    // Below a total margin of 0.1 that ratio is unstable, so the child is centered
                    // instead.
                    if (Mathf.Abs(totalmargin) < 0.1f) {
                        centmarg = (sequenceSize + amount - size * scale) * 0.5f;
                    } else {
                        centmarg = (low / totalmargin * (sequenceSize + amount - size * scale));
                    }
                    if (scale > 0) {
                        innerpos += (size - startSize) * scale * (anchor) + centmarg - low;
                    } else {
                        innerpos += (size - startSize) * scale * (anchor - 1) + centmarg - low;
                    }
                }
                // Converts back to a position relative to the parent's anchor, using the parent's
                // new size.
                innerpos -= (sequenceSize + amount) * sequenceAnchor;

                positionSetter(innerpos);
            }
            return size - startSize;
        }

        /// <summary>
        /// Hit test your child controls sorted by sorting layer id, order in sorting layer,
        /// and position relative to the parent elements.
        /// </summary>
        /// <returns>The control hit, or null if no control is hit.</returns>
        /// <param name="touch">The touch being queried for hit tests.</param>
        public Control HitTest(ConcreteTouch touch)
        {
            // Starts below every real layer so that the first layered control hit always
            // qualifies.
            LayerInfo zero;
            zero.layerID = int.MinValue;
            zero.orderInLayer = int.MinValue;
            return HitTest(touch, ref zero);
        }


        protected static LayerInfo GetLayerInfo(Renderer renderer)
        {
            LayerInfo layerInfo = new LayerInfo();
            layerInfo.layerID = 0;
            // For an unknown name, TryGetValue leaves layerID at 0, so the object ranks as the
            // first layer in the list.
            if (!layerNameToLayerOrder.TryGetValue(renderer.sortingLayerName, out layerInfo.layerID))
            {
                Debug.LogError("Sorting Layer " + renderer.sortingLayerName + " is unknown. To fix this error, select the object with your TouchDispatcher in the editor.");
            }

            layerInfo.orderInLayer = renderer.sortingOrder;
            return layerInfo;
        }


        protected static LayerInfo GetLayerInfo(ControlLayer layer)
        {
            LayerInfo layerInfo = new LayerInfo();
            layerInfo.layerID = 0;
            if (!layerNameToLayerOrder.TryGetValue(layer.layerName, out layerInfo.layerID))
            {
                Debug.LogError("Sorting Layer " + layer.layerName + " is unknown. To fix this error, select the object with your TouchDispatcher in the editor.");
            }

            layerInfo.orderInLayer = layer.orderInLayer;
            return layerInfo;
        }

        /// <summary>
        /// Hit test this control plus subcontrols, using sorting layer, layer order, and position to 
        /// determine if the control is the best hit candidate.
        /// </summary>
        /// <returns>The test.</returns>
        /// <param name="touch">Touch.</param>
        /// <param name="bestSortingLayer">Best sorting layer found so far.</param>
        protected virtual Control HitTest(ConcreteTouch touch, ref LayerInfo bestSortingLayer)
        {
            // Only activeSelf is checked. An inactive object returns before its children are
            // visited, so its whole subtree is skipped.
            if (!gameObject.activeSelf)
            {
                return null;
            }



            Control hitControl = null;

            Vector2 pos = touch.GetPositionInObject(this.gameObject);

            LayerInfo layerInfo = new LayerInfo();
            layerInfo.layerID = 0;
            layerInfo.orderInLayer = 0;

            ControlLayer layer = GetComponent<ControlLayer>();
            Control c = GetComponent<Control>();

            // A ControlLayer takes precedence over a Renderer's sorting data.
            if (layer != null)
            {
                layerInfo = GetLayerInfo(layer);
            }
            else if (GetComponent<Renderer>() != null)
            {
                layerInfo = GetLayerInfo(GetComponent<Renderer>());
            }
            else if (c != null)
            {
                // A Control with neither has no rank, so neither it nor its children can be hit.
                Debug.LogError("Controls must have renderers or ControlLayers to get at sorting layer information.");
                return null;
            }

            if ((layer != null || GetComponent<Renderer>() != null))
            {
                // A candidate must rank strictly above the best found so far, so on a tie the one
                // visited first keeps the touch. A rejected object's children are not tested
                // either.
                if (layerInfo.layerID < bestSortingLayer.layerID ||
                    (layerInfo.layerID == bestSortingLayer.layerID &&
                        layerInfo.orderInLayer <= bestSortingLayer.orderInLayer))
                {
                    return null;
                }
            }

            // A control with interaction disabled blocks touches to its whole subtree.
            if (c != null && !c.interactionEnabled)
            {
                return null;
            }

            // Bounds are relative to the anchor. With anchor 0.5 and width 100, x must lie in
            // -50..50. Children outside their parent's bounds are never reached.
            if (pos.x >= -this.anchor.x * this.currentSize.x &&
                pos.y >= -this.anchor.y * this.currentSize.y &&
                pos.x <= (1f - this.anchor.x) * this.currentSize.x &&
                pos.y <= (1f - this.anchor.y) * this.currentSize.y)
            {
                // Children are visited in transform order. A later child only replaces an earlier
                // hit when it ranks strictly higher, because the earlier hit has already raised
                // bestSortingLayer.
                foreach (Transform child in transform)
                {
                    var size = child.GetComponent<SizeBehavior>();
                    if (size != null)
                    {
                        Control tappedControlTest = size.HitTest(touch, ref bestSortingLayer);

                        if (tappedControlTest != null)
                        {
                            hitControl = tappedControlTest;
                        }
                    }


                }

                // The object's own control takes the touch only when no child did. It then becomes
                // the bar for the rest of the search.
                if (hitControl == null && c != null)
                {
                    hitControl = c;
                    bestSortingLayer = layerInfo;
                }
            }

            return hitControl;
        }

        /// <summary>
        /// This method detects if the first frame has run yet and applies new bounds 
        /// from the layout editor on load.
        /// </summary>
        private void Awake()
        {
            // Resize may already have run from another object's Awake. The flag keeps that size
            // instead of resetting it to layoutSize.
            if(!this.InitialSizeApplied)
            {
                this.currentSize = this.layoutSize;
                this.InitialSizeApplied = true;
            }
        }

        /// <summary>
        /// This is the actual method that resizes controls. 
        /// It applies the size change and, if child resizing is enabled,
        /// resizes every child SizeBehavior according to its autosizing mask.
        /// </summary>
        /// <param name="delta">Delta.</param>
        /// <param name="deltaPosition">Delta position.</param>
        public void Resize (Vector2 delta, Vector2 deltaPosition)
        {
            // Covers Resize calls that arrive before this object's Awake, so the delta is applied
            // to the layout size rather than to zero.
            if (!this.InitialSizeApplied)
            {
                this.currentSize = this.layoutSize;
                this.InitialSizeApplied = true;
            }

            if (delta != Vector2.zero)
            {
                // deltaPosition is not used here. Children receive this object's size delta, not
                // its position change.
                this.currentSize += delta;

                if (resizeChildren)
                {
                    foreach (Transform child in this.transform)
                    {
                        SizeBehavior s = child.gameObject.GetComponent<SizeBehavior>();
                        if (s != null)
                        {
                            ResizeChild(s,delta);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The actual size of the size behavior object.  This value will be modified
        /// if modified and will apply resizing rules for all bounds systems that
        /// implement resize dynamically.
        /// </summary>
        protected Vector2 currentSize;
    }
}
