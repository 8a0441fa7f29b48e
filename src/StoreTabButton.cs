using Rebar.Ui;
using UnityEngine;

/// A button that switches the store controller to one of its tabs
public class StoreTabButton : NinePointButton {
    /// The store controller for this scene
    public StoreController Controller;
    
    /// The screen to display when this button is clicked
    public string TagToDisplay;

    /// <summary>
    /// Clicking sets the controller's tab, which also refreshes every tab's selected state.
    /// </summary>
    private void OnClick() {
        Controller.Tab = TagToDisplay;
    }
}
