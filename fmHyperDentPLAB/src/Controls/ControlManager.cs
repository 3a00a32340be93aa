/*
 * Declares the three display modes a control bar can take: default, toolbars, or calculation
 * messages.
 */
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Interfaces;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Utilities;
using dorvaVia.Companion;
using fmWPFApp.UserInterface;
using fmWPFApp.Commands;
using fmWPFApp.Controls;
using fmHyperDentWPF.AppLogic;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;


namespace dorvaVia
{
    public enum ControlBarMode
    {
        Default,
        Toolbars,
        CalculationMessages
    }
}
