/*
 * Groups five independent boolean flags for welcome-screen activities; as a struct it is copied on
 * assignment, and every flag defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

using meltaNor.Companion;

using Sylenix.Dental;
using fmHyperDentWPF.Commands;
using fmInterfaceBase.Commands;
using fmWPFApp.Commands;
using fmWPFApp;
using fmHyperDentWPF.Controls;
using fmHyperDentWPF.AppLogic;
using meltaNor.Commands;

namespace meltaNor.Controls
{
    public struct WelcomeActivities
    {
        public bool LoadPart;
        public bool OpenModel;
        public bool ShowHelp;
        public bool CloseWelcome;
        public bool CloseApp;
    }
}
