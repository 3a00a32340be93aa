using dorvaVia.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using fmHyperDent.Commands;
using fmWPFBase;
using fmInterfaceBase.AppLogic;
using fmWPFApp;
using InfoBox;
using dorvaVia.Helpers;
using fmHyperDentWPF;
using fmHyperDent.Presenters;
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
