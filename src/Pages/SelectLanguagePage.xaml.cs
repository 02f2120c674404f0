/*
 * Lets the user pick the UI language and then checks whether a newer app version exists before
 * moving on to device selection. The constructor fills the combo box with Korean and English,
 * switches resources to the installed UI culture and preselects Korean only for ko-KR. Each
 * selection change stores the chosen Language in App storage and switches the resource culture. On
 * next, checkAppVersion fetches the app item from Config: a newer version shows an update dialog
 * that opens the download URL for the stored locale, an older or equal one goes straight to device
 * selection, and an invalid item shows a retry dialog.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using RentaZo.UserControls;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace RentaZo.Pages
{
    /// <summary>
    /// SelectLanguagePage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SelectLanguagePage : Page, IPage
    {
        private int currentVersion;

        public event MainWindow.ChangePage OnChangePage;

        public SelectLanguagePage()
        {
            InitializeComponent();
            // Compared against the app item's Version in checkAppVersion to decide whether to
            // prompt for an update.
            currentVersion = Helpers.BuildConfig.getVersionCode();
            versionString.Text = Helpers.BuildConfig.getVersionString();

            langComboBox.Items.Add(new Language() {Display = "한국어", Locale = "ko-KR" });
            langComboBox.Items.Add(new Language() { Display = "English", Locale = "en-US" });

            System.Globalization.CultureInfo sysLocal = System.Globalization.CultureInfo.InstalledUICulture;
            // Resources switch to the installed culture name whatever it is, while the combo box
            // only offers ko-KR and en-US; any culture other than ko-KR preselects English.
            LocalResources.ChangeCulture(sysLocal.Name);
            if (String.Equals(sysLocal.Name, "ko-KR"))
            {
                langComboBox.SelectedIndex = 0;
            }
            else
            {
                langComboBox.SelectedIndex = 1;
            }
        }

        private void nextClick(object sender, RoutedEventArgs e)
        {
            checkAppVersion();
        }

        public void requestDimming(bool isDimming)
        {
            this.Dispatcher.Invoke(() =>
            {
                dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private async void checkAppVersion()
        {
            AppItem appItem = await Config.GetAppItem();
            Log.d("checkAppVersion", appItem?.ToString());
            if (AppItem.isValid(appItem))
            {
                // Strictly greater, so a server version equal to the build's own proceeds without
                // a prompt.
                if (appItem.Version > currentVersion)
                {
                    DialogCancelOk dialog = new DialogCancelOk();
                    dialog.Owner = Window.GetWindow(this);
                    dialog.onRequestDimming += requestDimming;
                    // Which button was pressed is ignored; the URL for the stored locale is opened
                    // and the page advanced only when getUrl returns a non-empty string, otherwise
                    // the user stays here.
                    dialog.onButtonClick += (click) =>
                    {
                        string locale = App.getStorage().language.Locale;
                        string url = appItem.getUrl(locale);
                        if (!String.IsNullOrEmpty(url))
                        {
                            ProcessStartInfo p = new ProcessStartInfo(url);
                            p.CreateNoWindow = true;
                            Process.Start(p);
                            OnChangePage(PAGE_ID.SELECT_DEVICE);
                        }
                    };
                    dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_UPDATE"]);
                    dialog.setText(LocalStringResource.GetInstance()["STR_TEXT_PU_UPDATE"]);
                    dialog.setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"]);
                    dialog.ShowDialog();
                } else
                {
                    OnChangePage(PAGE_ID.SELECT_DEVICE);
                }
            } else
            {
                DialogCancelOk dialog = new DialogCancelOk();
                dialog.Owner = Window.GetWindow(this);
                dialog.onRequestDimming += requestDimming;
                // Retry calls checkAppVersion again, which shows a new dialog if the fetch fails
                // again; cancel leaves the user on this page.
                dialog.onButtonClick += (confirm) =>
                {
                    if (confirm)
                    {
                        checkAppVersion();
                    }
                };
                dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_NETERROR"]);
                // This placeholder is matched as "[Error Code]" with a capital C, and the key
                // ERROR_CODE differs from the firmware page's STR_TEXT_PU_ERRORCODE.
                dialog.setBlueText(LocalStringResource.GetInstance()["ERROR_CODE"].Replace("[Error Code]", Error.ERR_INVALID_APP_ITEM.ToString()));
                dialog.setText(LocalStringResource.GetInstance()["STR_TEXT_PU_NETERROR"]);
                dialog.setButton1(LocalStringResource.GetInstance()["STR_BTN_CM_CANCEL"]);
                dialog.setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_RETRY"]);
                dialog.ShowDialog();
            }
        }

        private void langComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast relies on every combo item being a Language, as added in the constructor.
            Language selectedLanguage = (Language)(sender as ComboBox).SelectedItem;
            string lang = selectedLanguage.Locale;
            App.getStorage().language = selectedLanguage;
            LocalResources.ChangeCulture(lang);
        }
    }
}
