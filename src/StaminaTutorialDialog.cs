/*
 * Dismisses this tutorial dialog as soon as the HUD store is about to open, and removes its
 * observer when the player accepts or dismisses it.
 */
using Rebar.Util;

public class StaminaTutorialDialog : DialogOld {
    protected override void Start() {
        base.Start();
        NotificationCenter.DefaultCenter.AddObserver(StoreOpened, "HudStoreWillOpen");
    }

    void StoreOpened(Notification note) {
        Dismiss();
    }

    public override void Yes() {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        base.Yes();
    }

    public override void Dismiss() {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        base.Dismiss();
    }
}
