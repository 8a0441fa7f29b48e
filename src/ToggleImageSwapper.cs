/*
 * Switches a target Image between two sprites to match a boolean state, such as a toggle's value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleImageSwapper : MonoBehaviour
{
    public Sprite OnImage;
    public Sprite OffImage;
    public Image TargetGraphic;

    public void SetToggleImageState(bool newState)
    {
        this.TargetGraphic.sprite = newState ? this.OnImage : this.OffImage;
    }
}
