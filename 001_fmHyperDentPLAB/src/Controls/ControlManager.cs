using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Interfaces;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Constants;
using fmWPFBase.Utilities;
using fmInterfaceBase.Constants;
using fmInterfaceBase.Exceptions;
using dorvaVia.Companion;
using fmWPFApp.UserInterface;
using fmWPFBase.UserInterface;
using fmWPFApp.Commands;
using fmWPFApp.Controls;
using fmHyperDentWPF.AppLogic;
using fmWPFApp.AppLogic.UserLevel;
using fmWPFApp.UserInterface.Wizard;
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
