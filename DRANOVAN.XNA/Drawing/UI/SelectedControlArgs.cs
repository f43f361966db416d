/*
 * Carries the control chosen in a MenuScreen to MenuItemSelected handlers.
 */
using System;
using DRANOVAN.XNA.Drawing.UI.Controls;

namespace DRANOVAN.XNA.Drawing.UI
{
    public class SelectedControlArgs : EventArgs
    {
        public SelectedControlArgs(Control control)
        {
            Control = control;
        }

        public Control Control { get; private set; }
    }
}
