/*
 * Builds the list of selectable devices, enables the next button only when the device view reports
 * a nonzero item count, and on next stores the chosen device and its version list in the shared
 * App storage before asking the host to switch to the firmware page. The device list comes from
 * Config: a single hard-coded stick entry when the app item's Version is below 10003, otherwise
 * each model from the device list whose info loads and passes isValid. SelectFirmwarePage reads
 * deviceInfo and versionList from storage in its constructor, so both are written before
 * OnChangePage is raised.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using RentaZo.UserControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RentaZo.Pages
{
    /// <summary>
    /// SelectDevicePage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SelectDevicePage : Page, IPage
    {
        public event MainWindow.ChangePage OnChangePage;
        private DeviceInfo selectedDevice;
        public SelectDevicePage()
        {
            InitializeComponent();
            // Subscribed before makeDeviceList is started, so the next button's state follows the
            // view's count from the first item added.
            deviceView.onitemSizeChanged += DeviceView_SizeChanged;
            versionString.Text = Helpers.BuildConfig.getVersionString();
            // makeDeviceList is async void, so the constructor returns before the list is filled
            // and items appear as each Config await completes.
            makeDeviceList();
        }

        private void DeviceView_SizeChanged(int size)
        {
            nextBtn.IsEnabled = size > 0;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
        private async void makeDeviceList()
        {
            AppItem appItem = await Config.GetAppItem();
            // Only the app item's Version chooses between the fixed single-device list and the
            // list fetched from Config.
            if (appItem.Version < 10003)
            {
                var mstick = new DeviceInfo() { Name = "Mstick", Model = "mg-s01", Image = "/Resources/img_stick.png" };
                Dictionary<String, String> dicPath = new Dictionary<string, string>();
                dicPath.Add("default", "http://www.vendor.example/devices/stick/s01_releasenotes_eng.htm");
                dicPath.Add("ko-KR", "http://www.vendor.example/devices/stick/s01_releasenotes_kor.htm");
                mstick.Release_notes = dicPath;
                deviceView.addItem(mstick);
            }
            else
            {
                List<String> deviceList = await Config.GetDeviceList();
                foreach (String deviceModel in deviceList)
                {
                    DeviceInfo deviceInfo = await Config.GetDeviceInfoItem(deviceModel);
                    // Models whose info is null or fails isValid are skipped, so an empty or
                    // entirely invalid device list leaves the view with no items.
                    if (deviceInfo != null && deviceInfo.isValid())
                    {
                        deviceView.addItem(deviceInfo);
                    }
                }
            }
        }

        public void requestDimming(bool isDimming)
        {
            // Marshalled through the Dispatcher so dialogs can toggle the overlay via
            // onRequestDimming from any thread.
            this.Dispatcher.Invoke(() =>
            {
                dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void nextClick(object sender, RoutedEventArgs e)
        {
            // The device is stored first because getVersionList reads selectedDevice.Model for its
            // Config lookup.
            selectedDevice = deviceView.selectedDevices();
            selectDeviceName(selectedDevice);
            getVersionList();
        }

        private async void getVersionList()
        {
            // Awaited before the page change so versionList is already in storage when the
            // firmware page reads it.
            var ver = await Config.GetVersionList(selectedDevice.Model);
            selectDeviceVersions(ver);
            OnChangePage(PAGE_ID.SELECT_FIRMWARE);
        }

        private void selectDeviceName(DeviceInfo item)
        {
            App.getStorage().deviceInfo = item;
        }

        private void selectDeviceVersions(List<Versions> ver)
        {
            App.getStorage().versionList = ver;
        }
    }
}
