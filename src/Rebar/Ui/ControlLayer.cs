using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Gives an object without a Renderer a sorting layer and order for hit testing.
    /// </summary>
    public class ControlLayer : MonoBehaviour
    {
        public string layerName = "Default";
        public int orderInLayer;
    }
}
