/*
 * Holds a global flag for whether banners may show, starting true, and raises AllowBannersChanged
 * whenever its value actually changes.
 */
using System;
using UnityEngine;

public class BannerOverlays
{
    #region Public Events

    public static event Action AllowBannersChanged;

    #endregion

    #region Public Properties

    private static bool allowBanners = true;
    public static bool AllowBanners
    {
        get { return allowBanners; }

        set
        {
            // Assigning the value it already holds raises no event.
            if (value != allowBanners) {
                allowBanners = value;
                if (AllowBannersChanged != null) {
                    AllowBannersChanged();
                }
            }
        }
    }

    #endregion
}
