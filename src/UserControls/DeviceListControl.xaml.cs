/*
 * Shows devices in a list, selects the first device added, and reports the item count through
 * onitemSizeChanged after each addition.
 */
using RentaZo.Models;
using System.Windows.Controls;

namespace RentaZo.UserControls
{
    /// <summary>
    /// Devices shown by image and name; the first one added is chosen.
    /// </summary>
    public partial class DeviceListControl : UserControl
    {
        public delegate void ItemSizeChanged(int size);
        public event ItemSizeChanged onitemSizeChanged;

        public DeviceListControl()
        {
            InitializeComponent();
        }

        public void addItem(DeviceInfo item)
        {
            deviceList.Items.Add(item);
            // Only an empty selection is set, so a choice made earlier is kept when more devices
            // arrive.
            if (deviceList.SelectedIndex < 0)
            {
                deviceList.SelectedIndex = 0;
            }
            onitemSizeChanged?.Invoke(deviceList.Items.Count);
        }

        public DeviceInfo selectedDevices()
        {
            // Gives null when nothing is selected or the selected item is not a DeviceInfo.
            return deviceList.SelectedItem as DeviceInfo;
        }
    }
}
