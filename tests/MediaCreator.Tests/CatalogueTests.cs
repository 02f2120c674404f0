/*
 * Walks the catalogue the way the pages read it: app item, device list, device info, versions,
 * then firmware for each version. Each step uses the previous step's result as its key.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace RentaZo.Tests
{
    /// <summary>
    /// Shares the "working folder" collection with DownloadTests, so xUnit does not run the two
    /// classes at the same time.
    /// </summary>
    [Collection("working folder")]
    public class CatalogueTests
    {
        /// <summary>
        /// What the language, device and firmware pages read, from stubs/media_creator.json.
        /// </summary>
        [Fact]
        public async Task StubCatalogueGivesAppDevicesVersionsAndFirmware()
        {
            AppItem app = await Config.GetAppItem();
            Assert.True(AppItem.isValid(app));
            // The catalogue's app version may equal the build's version code but may not exceed
            // it.
            Assert.True(app.Version <= BuildConfig.getVersionCode());

            List<string> models = await Config.GetDeviceList();
            Assert.Equal(new[] { "mg-s03" }, models);

            DeviceInfo device = await Config.GetDeviceInfoItem(models[0]);
            Assert.Equal("mg-s03", device.Model);
            Assert.True(device.isValid());

            List<Versions> versions = await Config.GetVersionList(device.Model);
            // Versions come back newest first, in catalogue order.
            Assert.Equal(new[] { "1.1.0", "1.0.0" }, versions.ConvertAll(v => v.Version));
            Assert.All(versions, v => Assert.True(v.isValid()));

            DeviceFwItem firmware = await Config.GetDeviceFwItem(device.Model, "1.1.0");
            Assert.True(DeviceFwItem.isValid(firmware));
            Assert.Equal("MGS03", firmware.Normal.Source_path);
            Assert.True(firmware.Recovery.Copy);
            Assert.True(DeviceFwItem.isValid(await Config.GetDeviceFwItem(device.Model, "1.0.0")));
        }
    }
}
