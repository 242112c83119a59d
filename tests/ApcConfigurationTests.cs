/*
 * Tests apc.cfg handling. A product entry is created in a fresh AirportController folder, read
 * back with its version, folder, simulator and options, and then removed, with every step checked
 * through a new read of the folder. A second test checks on the default options that the ground
 * handling and animated traffic flags exclude each other.
 */
using System.IO;
using VelteNix.CommonConfigurationDocuments;
using Xunit;

namespace VelteNix.Installer.Tests
{
    /// <summary>
    /// apc.cfg and the product options stored in it.
    /// </summary>
    public class ApcConfigurationTests
    {
        [Fact]
        public void ProductIsWrittenReadBackAndRemoved()
        {
            using (var temp = new TempFolder())
            {
                string apcFolder = temp.Combine("AirportController");
                // Without the second argument, a folder with no configuration gives null; passing
                // true on the next line makes one instead.
                Assert.Null(AirportControllerConfiguration.GetAirportControlerInfo(apcFolder));
                AirportControllerConfiguration config = AirportControllerConfiguration.GetAirportControlerInfo(apcFolder, true);
                ProductConfiguration options = ProductConfiguration.GetDefaultConfig();
                // The read-back check below expects "DFLT" for this field, not the value set here.
                options.AirportFacilityCustomization = "----";

                config.CreateAirportConfigurationFile(temp.Path, "Mega Airport Prague", new ModuleVersion("1.2.3.4"), "/scenery", "Prepar3D V4", options);

                AirportControllerConfiguration read = AirportControllerConfiguration.GetAirportControlerInfo(apcFolder);
                var product = Assert.IsType<AirportSceneryInfoContainer>(read.GetProductInfo("Mega Airport Prague"));
                Assert.Equal("Prepar3D V4", read.SimulatorType);
                Assert.Equal(new[] { "1.2.3.4", "/scenery", "DFLT" }, new[] { product.ProductVersion.ToString(), product.ProductFolder, product.AirportControllerConfig.AirportFacilityCustomization });
                Assert.Equal(ProductType.AirportScenery, product.Type);
                Assert.True(product.AirportControllerConfig.AIGroundHandling);
                Assert.True(product.AirportControllerConfig.HDTextures);

                // The removal must reach disk: a fresh GetAirportControlerInfo call finds no
                // installed products.
                read.RemoveProduct("Mega Airport Prague");
                Assert.Empty(AirportControllerConfiguration.GetAirportControlerInfo(apcFolder).InstalledProducts);
            }
        }

        [Fact]
        public void GroundHandlingAndAnimatedTrafficExcludeEachOther()
        {
            ProductConfiguration options = ProductConfiguration.GetDefaultConfig();
            Assert.True(options.AIGroundHandling);
            Assert.False(options.AnimTrafficAirport);

            // Setting either flag to true clears the other. Both directions are checked in turn.
            options.AnimTrafficAirport = true;
            Assert.False(options.AIGroundHandling);

            options.AIGroundHandling = true;
            Assert.False(options.AnimTrafficAirport);
        }
    }
}
