using RentaZo.Helpers;
using RentaZo.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RentaZo.Pages {
    /// <summary>
    /// CompletePage.xaml 的互動邏輯
    /// </summary>
    public partial class CompletePage : Page, IPage {
        public event MainWindow.ChangePage OnChangePage;

        public CompletePage() {
            InitializeComponent();

            versionString.Text = BuildConfig.getVersionString();

            result.OnFinishPage += Result_OnFinishPage;

            updateImages();
        }

        /// <summary>
        /// This async void runs from the constructor, so the images appear only after the config
        /// has loaded.
        /// </summary>
        private async void updateImages() {
            // Below app version 10003, three fixed localized images are used. An app item that
            // could not be read counts as newer.
            if ((await Config.GetAppItem())?.Version < 10003) {
                result.setItems(new List<string>() {
                    LocalStringResource.GetInstance()["IMG_STICK_01"],
                    LocalStringResource.GetInstance()["IMG_STICK_02"],
                    LocalStringResource.GetInstance()["IMG_STICK_03"]
                });
            }
            else {
                Dictionary<string, List<string>> tutorialList = App.getStorage().fwItem.Tutorial_images ?? new Dictionary<string, List<string>>();
                // The image list for the current culture is used, falling back to "default". If
                // neither key exists, no image is shown and the buttons appear at once.
                List<string> currentImage = tutorialList.ContainsKey(LocalStringResource.GetInstance().CurrentCulture) ? tutorialList[LocalStringResource.GetInstance().CurrentCulture] : tutorialList.ContainsKey("default") ? tutorialList["default"] : new List<string>();
                result.setItems(currentImage);
            }
        }

        /// <summary>
        /// Both buttons appear only when the last image is shown.
        /// </summary>
        private void Result_OnFinishPage(bool isLast) {
            goFinish.Visibility = isLast ? Visibility.Visible : Visibility.Collapsed;
            goToMain.Visibility = isLast ? Visibility.Visible : Visibility.Collapsed;
        }

        public void requestDimming(bool isDimming) {
            this.Dispatcher.Invoke(() => {
                if (isDimming) {
                    dimming.Visibility = Visibility.Visible;
                }
                else {
                    dimming.Visibility = Visibility.Collapsed;
                }
            });
        }

        private void nextClick(object sender, RoutedEventArgs e) {
            Application.Current.Shutdown();
        }

        private void backClick(object sender, RoutedEventArgs e) {
            OnChangePage(PAGE_ID.SELECT_DEVICE);
        }

    }
}
