/*
 * Points the product distributor at the PLAB UI component folder through the relative path it
 * returns.
 */
using Sylenix.Dental;
using fmInterfaceBase.AppLogic;
using InfoBox;
using fmWPFApp;

namespace dorvaVia
{
    public class ProductDistributorRenritro : fmHyperDentWPF.ProductDistributor
    {
        protected override string OnGetUIComponentPath()
        {
            return @"UIComponents\PLAB\";
        }
    }
}
