/*
 * Operations the application's user interface offers to other components. They include tray menu
 * hooks, user notifications, opening the transfer and settings views, and marshalling calls onto
 * the UI thread.
 */
using System;
using System.Windows.Forms;

namespace AlsaVia.Common.GUI
{
    public interface IAppUI
    {
        event EventHandler<TrayMenuOpeningEventArgs> TrayMenuOpening;

        event EventHandler TrayIconDoubleClick;

        IWin32Window MainWindow { get; }

        void Notify(string message);

        void Warn(string message);

        ToolStripItem AddTrayMenuItem(string text);

        void AddTrayMenuItem(ToolStripItem value);

        void BeginInvokeIfRequired(MethodInvoker method);

        void ShowFileTransfers();

        void ShowSettings(string pageName = null);

        void Close();
    }
}
