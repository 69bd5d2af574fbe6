/*
 * Looks up a product's calibration message in ProductConfig.ProductConfigs, returning null when
 * the id has no entry.
 */
using torsaTix.Model;

namespace torsaTix.Shared
{
    public static class ProductConfigExtension
    {
        public static string GetCalMessage(this ProductId id)
        {
            if (ProductConfig.ProductConfigs.ContainsKey(id))
            {
                return ProductConfig.ProductConfigs[id].CalMessage;
            }
            return null;
        }
    }
}
