/*
 * Fixes the mode key to featureCurve and the sub key to archcurve; only the sub key tells it apart
 * from the alveolar ridge variant.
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
    public class SetPrepareMode_FeatureCurve_Archcurve : SetPrepareMode
    {
        public SetPrepareMode_FeatureCurve_Archcurve() : base("featureCurve", "archcurve")
        {
        }
    }
}
