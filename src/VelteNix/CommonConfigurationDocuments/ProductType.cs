/*
 * Product kinds used in installed-product entries, and the three jetway modes an airport
 * configuration can use.
 */
namespace VelteNix.CommonConfigurationDocuments
{
    public enum ProductType
    {
        AirportScenery,
        AreaScenery
    }

    public enum UsedJetways
    {
        DYNAMIC,
        STATIC,
        OFF,
    }
}
