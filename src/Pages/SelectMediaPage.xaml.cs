/*
 * Lists the removable drives that RufusHelper reports and checks the chosen one against the stored
 * firmware's Required_disk_size. It then asks the library to format the drive with the firmware's
 * file system. The four library events are attached on Loaded and removed on Unloaded, so the page
 * reacts to device lists, format results and errors only while it is shown. A finished format
 * stores the volume in Storage and moves to the download page; any failure shows a dialog with a
 * numeric error code.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using RentaZo.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RentaZo.Pages
{
    /// <summary>
    /// Lists the USB drives and formats the chosen one for the stored firmware.
    /// </summary>
    public partial class SelectMediaPage : Page, IPage
    {
        public event MainWindow.ChangePage OnChangePage;

        /// <summary>
        /// One list entry; Index is the number later passed to Format, and ToString gives the shown
        /// text, e.g. Name "USB" with Label "E" reads "USB (E:)".
        /// </summary>
        private class Media
        {
            public string Name;
            public string Label;
            public int Index;

            public override string ToString()
            {
                return Name + " (" + Label + ":)";
            }
        }

        public SelectMediaPage()
        {
            InitializeComponent();
            versionString.Text = BuildConfig.getVersionString();
            formatText.Text = LocalStringResource.GetInstance()["STR_TEXT_SM_FORMAT"];

            Loaded += SelectMediaPage_Loaded;
            Unloaded += SelectMediaPage_Unloaded;
        }

        private void SelectMediaPage_Loaded(object sender, RoutedEventArgs e)
        {
            RufusHelper rufus = RufusHelper.GetInstance();
            rufus.OnDeviceList += RufusHelper_OnDeviceList;
            rufus.OnDeviceChanged += RufusHelper_OnDeviceChanged;
            rufus.OnFormatDone += RufusHelper_OnFormatDone;
            rufus.OnFormatError += RufusHelper_OnFormatError;
            // The list fills through OnDeviceList, one added Media per call, so the handlers are
            // attached before asking.
            rufus.GetDevices();
        }

        private void SelectMediaPage_Unloaded(object sender, RoutedEventArgs e)
        {
            RufusHelper rufus = RufusHelper.GetInstance();
            // Undoes exactly the four attachments made in SelectMediaPage_Loaded, so after unload
            // no format result can change pages from this page.
            rufus.OnDeviceList -= RufusHelper_OnDeviceList;
            rufus.OnDeviceChanged -= RufusHelper_OnDeviceChanged;
            rufus.OnFormatDone -= RufusHelper_OnFormatDone;
            rufus.OnFormatError -= RufusHelper_OnFormatError;
        }

        private void RufusHelper_OnDeviceList(string name, string label, int index)
        {
            mediaList.Items.Add(new Media() { Name = name, Label = label, Index = index });
        }

        private void RufusHelper_OnDeviceChanged()
        {
            // Clearing first keeps the old entries from staying beside the ones the new GetDevices
            // call reports.
            mediaList.Items.Clear();
            RufusHelper.GetInstance().GetDevices();
        }

        private void RufusHelper_OnFormatDone(string volume)
        {
            // Stored before the page change, so the next page can read the formatted volume from
            // Storage.
            App.getStorage().volume = volume;
            OnChangePage(PAGE_ID.DOWNLOAD);
        }

        private void RufusHelper_OnFormatError(string msg, int id)
        {
            Log.e("Format", msg);
            // Library ids are shifted by ERR_FORMAT_ERROR_BASE, so id 3 shows as that base plus 3.
            showErrorDialog(Error.ERR_FORMAT_ERROR_BASE + id);
        }

        private void mediaList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            nextBtn.IsEnabled = mediaList.SelectedItem != null;
        }

        /// <summary>
        /// Goes through Dispatcher.Invoke so a caller on another thread can still change the
        /// overlay, which covers the page while a dialog is open.
        /// </summary>
        public void requestDimming(bool isDimming)
        {
            this.Dispatcher.Invoke(() =>
            {
                dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void backClick(object sender, RoutedEventArgs e)
        {
            OnChangePage(PAGE_ID.SELECT_FIRMWARE);
        }

        /// <summary>
        /// The drive must hold the firmware. OnFormatDone moves on once the library has formatted
        /// it.
        /// </summary>
        private void nextClick(object sender, RoutedEventArgs e)
        {
            // nextBtn is enabled only while something is selected, so SelectedItem is a Media
            // here.
            Media media = (Media)mediaList.SelectedItem;
            FwItem fwItem = App.getStorage().fwItem;
            // A drive smaller than the firmware needs stops here, before any format starts.
            if (Util.GetTotalSize(media.Label) < fwItem.Required_disk_size)
            {
                showErrorDialog(Error.ERR_INSUFFICIENT_DISK_SPACE);
                return;
            }

            // Format_type names the file system without its prefix, as "FAT32" for FS_FAT32.
            FS_TYPE type = FS_TYPE.FS_FAT32;
            // Trace: an empty Format_type keeps FS_FAT32; "fat32" also gives FS_FAT32 because the
            // parse ignores case; a name with no matching member gives FS_UNKNOWN, since a failed
            // TryParse would otherwise leave type at the enum's default.
            if (!string.IsNullOrEmpty(fwItem.Format_type) && !Enum.TryParse("FS_" + fwItem.Format_type, true, out type))
            {
                type = FS_TYPE.FS_UNKNOWN;
            }
            // Only a nonzero return counts as failure here; after a zero return the page waits for
            // OnFormatDone or OnFormatError.
            if (RufusHelper.GetInstance().Format(media.Index, (int)type) != 0)
            {
                showErrorDialog(Error.ERR_FORMAT_FAILED);
            }
        }

        private void showErrorDialog(int errorCode)
        {
            DialogCancelOk dialog = new DialogCancelOk();
            // Owner ties the modal dialog to this page's window, and requestDimming dims the page
            // for as long as the dialog is open.
            dialog.Owner = Window.GetWindow(this);
            dialog.onRequestDimming += requestDimming;
            dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_USBERROR"])
                .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", errorCode.ToString()))
                .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_USBERROR"])
                .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                .ShowDialog();
        }
    }
}
