/*
 * Fixes the prepare mode key to partProps with an empty sub key; SetPrepareMode does all the work.
 */
using dorvaVia.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using fmHyperDent.Commands;
using fmWPFBase;
using fmInterfaceBase.AppLogic;
using fmWPFApp;
using InfoBox;
using fmHyperDentWPF;
using fmHyperDentWPF.Controls;
using dorvaVia.Companion;

namespace dorvaVia.Commands
{
    public class SetPrepareMode_PartProps : SetPrepareMode
    {
        public SetPrepareMode_PartProps() : base("partProps")
        {
        }
    }
}
