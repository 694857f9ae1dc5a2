/*
 * Tells tray-menu handlers whether the advanced menu is being opened.
 */
using System;

namespace AlsaVia.Common.GUI
{
    public sealed class TrayMenuOpeningEventArgs : EventArgs
    {
        public TrayMenuOpeningEventArgs(bool isAdvanced)
        {
            IsAdvanced = isAdvanced;
        }

        public bool IsAdvanced { get; }
    }
}
