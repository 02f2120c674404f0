using RentaZo.Helpers;
using RentaZo.Pages;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace RentaZo
{
    public partial class MainWindow : Window
    {
        public delegate void ChangePage(PAGE_ID pageId);

        public MainWindow()
        {
            InitializeComponent();
            Page_OnChangePage(PAGE_ID.SELECT_LANGUAGE);
        }

        /// <summary>
        /// The library answers by messages to this window, so it starts once the window has its
        /// handle.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            RufusHelper.GetInstance().Init((HwndSource)PresentationSource.FromVisual(this));
        }

        /// <summary>
        /// Pages read Storage in their constructors, so every change builds a fresh page.
        /// </summary>
        private void Page_OnChangePage(PAGE_ID pageId)
        {
            Page page = null;
            switch (pageId)
            {
                case PAGE_ID.SELECT_LANGUAGE:
                    SelectLanguagePage language = new SelectLanguagePage();
                    language.OnChangePage += Page_OnChangePage;
                    page = language;
                    break;
                case PAGE_ID.SELECT_DEVICE:
                    SelectDevicePage device = new SelectDevicePage();
                    device.OnChangePage += Page_OnChangePage;
                    page = device;
                    break;
                case PAGE_ID.SELECT_FIRMWARE:
                    SelectFirmwarePage firmware = new SelectFirmwarePage();
                    firmware.OnChangePage += Page_OnChangePage;
                    page = firmware;
                    break;
                case PAGE_ID.SELECT_MEDIA:
                    SelectMediaPage media = new SelectMediaPage();
                    media.OnChangePage += Page_OnChangePage;
                    page = media;
                    break;
                case PAGE_ID.DOWNLOAD:
                    DownloadPage download = new DownloadPage();
                    download.OnChangePage += Page_OnChangePage;
                    page = download;
                    break;
                case PAGE_ID.COMPLETE:
                    CompletePage complete = new CompletePage();
                    complete.OnChangePage += Page_OnChangePage;
                    page = complete;
                    break;
            }
            frame.Navigate(page);
        }

        /// <summary>
        /// There is no going back: the journal keeps no earlier page.
        /// </summary>
        private void frame_Navigated(object sender, NavigationEventArgs e)
        {
            frame.RemoveBackEntry();
        }
    }
}
