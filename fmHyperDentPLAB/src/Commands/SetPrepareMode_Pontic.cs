/*
 * Fixes the prepare mode key to pontic with an empty sub key; SetPrepareMode does all the work.
 */
using dorvaVia.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using fmHyperDent.Commands;
using fmWPFBase;
using fmWPFApp;
using InfoBox;
using fmHyperDentWPF;
using fmHyperDentWPF.Controls;
using dorvaVia.Companion;

namespace dorvaVia.Commands
{
    public class SetPrepareMode_Pontic : SetPrepareMode
    {
        public SetPrepareMode_Pontic() : base("pontic")
        {
        }
    }
}
