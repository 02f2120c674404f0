using RentaZo.Helpers;
using RentaZo.Pages;
using System;
using System.Windows;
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
            IPage page = null;
            switch (pageId)
            {
                case PAGE_ID.SELECT_LANGUAGE:
                    page = new SelectLanguagePage();
                    break;
                case PAGE_ID.SELECT_DEVICE:
                    page = new SelectDevicePage();
                    break;
                case PAGE_ID.SELECT_FIRMWARE:
                    page = new SelectFirmwarePage();
                    break;
                case PAGE_ID.SELECT_MEDIA:
                    page = new SelectMediaPage();
                    break;
                case PAGE_ID.DOWNLOAD:
                    page = new DownloadPage();
                    break;
                case PAGE_ID.COMPLETE:
                    page = new CompletePage();
                    break;
            }
            page.OnChangePage += Page_OnChangePage;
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
