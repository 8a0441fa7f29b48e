using UnityEngine;

namespace Rebar.Ui
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Where this transform sits in the local space of another one (usually an ancestor, such
        /// as the scrolled content it lies in).
        /// </summary>
        public static Vector3 GetRelativePosition(this Transform transform, Transform relativeTo)
        {
            return relativeTo.InverseTransformPoint(transform.position);
        }
    }
}
