/*
 * Points the base distributor at the relative PL folder of UI components.
 */
namespace meltaNor
{
    public class ProductDistributorLite : fmHyperDentWPF.ProductDistributor
    {
        protected override string OnGetUIComponentPath()
        {
            return @"UIComponents\PL\";
        }
    }
}
