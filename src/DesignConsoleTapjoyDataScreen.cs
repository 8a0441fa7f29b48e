/*
 * Lets a developer choose a cached Tapjoy balance on a slider and store it through the save
 * manager. The slider only writes to fakeTapjoyCurrency. The Set button sits in a group whose
 * condition is true while that value differs from the saved balance.
 */
using Rebar;
using UnityEngine;

public class DesignConsoleTapjoyDataScreen : DesignConsoleScreen {

    int fakeTapjoyCurrency;

    public DesignConsoleTapjoyDataScreen()
        : base("Tapjoy") {
            AddControl(new DesignConsoleSliderControl("Cached Tapjoy balance", -1, 1000, TelratraSaveManager.Instance.TapjoyCurrency, f => fakeTapjoyCurrency = (int)f, FormatTapjoyBalance));

            AddGroup(()=>TelratraSaveManager.Instance.TapjoyCurrency != fakeTapjoyCurrency,
                new DesignConsoleButtonControl("Set Cached balance", () => TelratraSaveManager.Instance.UpdateTapjoyCurrency("Gold Shields", fakeTapjoyCurrency))
            );

            AddText("This screen is not fully functional anymore. Does anybody need it to be?");
        }

        string FormatTapjoyBalance(float f) {
            int i = (int)f;
            // A slider value of -1, the slider's minimum, is shown as Not Loaded.
            if (i < 0) {
                return "Not Loaded";
            } else {
                return i.ToString();
            }
        }

        void ResetTapjoyBalance() {
        }
    }
