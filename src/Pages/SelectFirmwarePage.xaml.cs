/*
 * Shows the firmware versions of the device chosen on the previous page and turns the chosen one
 * into a firmware item for the next step. The constructor copies each stored version into a new
 * Versions object, tags the first with the localized latest label, reformats its release date by
 * locale and binds the copies to the combo box. On next, getFwData strips that label again, asks
 * Config for the device firmware item, picks the normal or recovery image from the update check
 * box and stores it with the update flag before moving to the media page; an invalid item shows an
 * error dialog instead. Back returns to device selection and the notes button opens the device's
 * release notes.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using RentaZo.UserControls;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RentaZo.Pages
{
    /// <summary>
    /// SelectFirmwarePage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SelectFirmwarePage : Page, IPage
    {
        /// <summary>
        /// Display copies of storage.versionList; the label and reformatted date written here stay
        /// in these copies and never reach storage.
        /// </summary>
        ObservableCollection<Versions> versions = new ObservableCollection<Versions>();
        public event MainWindow.ChangePage OnChangePage;
        private DeviceInfo selectedDevice;

        public SelectFirmwarePage()
        {
            InitializeComponent();
            versionString.Text = Helpers.BuildConfig.getVersionString();
            Storage storage = App.getStorage();
            selectedDevice = storage.deviceInfo;

            versions.Clear();
            for (int i = 0; i < storage.versionList.Count; i++)
            {
                var ver = new Versions();
                Versions sver = storage.versionList[i];
                ver.Version = sver.Version;
                if (i == 0)
                {
                    // Only the first entry gets the STR_BTN_SF_LATEST text appended to its
                    // version; getFwData removes it before the Config lookup.
                    ver.Version += LocalStringResource.GetInstance()["STR_BTN_SF_LATEST"];
                }
                // Release_date is read as a run of digits: the first four characters are the year,
                // the next two the month and the next two the day.
                DateTime dateTime = new DateTime(Int32.Parse(sver.Release_date.Substring(0, 4)), Int32.Parse(sver.Release_date.Substring(4, 2)), Int32.Parse(sver.Release_date.Substring(6, 2)));
                String releaseDate = sver.Release_date;
                // Korean locales get year-month-day, English locales month-day-year, and any other
                // locale keeps the raw stored string.
                if (storage.language.Locale.StartsWith("ko"))
                {
                    releaseDate = dateTime.ToString("yyyy-MM-dd");
                } 
                else if (storage.language.Locale.StartsWith("en"))
                {
                    releaseDate = dateTime.ToString("MM-dd-yyyy");
                }
                ver.Release_date = releaseDate;
                versions.Add(ver);
            }

            versionComboBox.ItemsSource = versions;
            // Index 0 is the entry tagged as latest, so it is preselected.
            versionComboBox.SelectedIndex = 0;
        }

        public void requestDimming(bool isDimming)
        {
            this.Dispatcher.Invoke(() =>
            {
                dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Update mode starts checked, so the normal image is used unless the user unchecks it.
            updateFW.IsChecked = true;
        }

        private void nextClick(object sender, RoutedEventArgs e)
        {
            getFwData();
        }

        private void backClick(object sender, RoutedEventArgs e)
        {
            OnChangePage(PAGE_ID.SELECT_DEVICE);
        }

        private void notes_Click(object sender, RoutedEventArgs e)
        {
            showReleaseNotes(selectedDevice);
        }

        private void showReleaseNotes(DeviceInfo item)
        {
            // Looks up the release notes by the current culture name and falls back to the
            // "default" key when that culture has no entry, then starts a process on the resulting
            // path.
            ProcessStartInfo p = new ProcessStartInfo(item.Release_notes.ContainsKey(LocalStringResource.GetInstance().CurrentCulture) ? item.Release_notes[LocalStringResource.GetInstance().CurrentCulture] : item.Release_notes["default"]);
            p.CreateNoWindow = true;
            Process.Start(p);
        }

        private async void getFwData()
        {
            var ver = versionComboBox.SelectedItem as Versions;
            String version = ver.Version;
            // Strips the label added in the constructor so Config receives the bare version
            // string.
            if (ver.Version.Contains(LocalStringResource.GetInstance()["STR_BTN_SF_LATEST"]))
            {
                version = version.Replace(LocalStringResource.GetInstance()["STR_BTN_SF_LATEST"], "");
            }
            var deviceFwItem = await Config.GetDeviceFwItem(selectedDevice.Model, version);
            Log.d("getFwData", deviceFwItem?.ToString());
            if (DeviceFwItem.isValid(deviceFwItem))
            {
                bool isUpdateFw = updateFW.IsChecked.Value;
                FwItem fwItem;
                // The recovery image is chosen only when update mode is unchecked and Recovery
                // exists; a missing Recovery falls back to the normal image even in recovery mode.
                if (isUpdateFw || deviceFwItem.Recovery == null)
                {
                    fwItem = deviceFwItem.Normal;
                }
                else
                {
                    fwItem = deviceFwItem.Recovery;
                }
                Storage storage = App.getStorage();
                storage.fwItem = fwItem;
                // The flag is stored with the item so later pages can tell whether an update or a
                // recovery was requested.
                storage.update = isUpdateFw;
                
                OnChangePage(PAGE_ID.SELECT_MEDIA);
            }
            else
            {
                DialogCancelOk dialog = new DialogCancelOk();
                dialog.Owner = Window.GetWindow(this);
                dialog.onRequestDimming += requestDimming;
                // The handler does nothing, so closing the dialog leaves the user on this page to
                // pick again.
                dialog.onButtonClick += (confirm) =>
                {
                };
                dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_NETERROR"]);
                // Fills the "[Error code]" placeholder in the localized text with the invalid
                // firmware item error code.
                dialog.setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", Error.ERR_INVALID_DEVICE_FW_ITEM.ToString()));
                dialog.setText(LocalStringResource.GetInstance()["STR_TEXT_PU_NETERROR"]);
                dialog.setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"]);
                dialog.ShowDialog();
            }
        }
    }
}
