/*
 * Builds a modal dialog by chaining setters: each one fills a part, makes it visible and returns
 * the dialog, so parts that are never set keep their state from the XAML. It asks its owner to dim
 * when it loads and to undim when it closes. It reports through onButtonClick which of the two
 * buttons closed it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RentaZo.UserControls
{
    /// <summary>
    /// Modal dialog with up to two buttons: button1 is Cancel, button2 is OK or Retry.
    /// </summary>
    public partial class DialogCancelOk : Window
    {
        public delegate void RequestDimming(bool isDimming);
        public event RequestDimming onRequestDimming;

        public delegate void ButtonClick(bool isConfirm);
        public event ButtonClick onButtonClick;

        public DialogCancelOk()
        {
            InitializeComponent();
            // Loaded and Closed both go through onRequestDimming, so the owner stays dim exactly
            // while the dialog is open; with no subscriber nothing happens.
            Loaded += (sender, e) => onRequestDimming?.Invoke(true);
            Closed += (sender, e) => onRequestDimming?.Invoke(false);
        }

        public DialogCancelOk setTitle(string title)
        {
            return show(titleText, title);
        }

        public DialogCancelOk setBlueText(string blue)
        {
            return show(blueText, blue);
        }

        public DialogCancelOk setText(string message)
        {
            return show(text, message);
        }

        public DialogCancelOk setButton1(string caption)
        {
            button1.Content = caption;
            button1.Visibility = Visibility.Visible;
            return this;
        }

        public DialogCancelOk setButton2(string caption)
        {
            button2.Content = caption;
            button2.Visibility = Visibility.Visible;
            return this;
        }

        private DialogCancelOk show(TextBlock block, string value)
        {
            block.Text = value;
            block.Visibility = Visibility.Visible;
            return this;
        }

        private void buttonClick(object sender, RoutedEventArgs e)
        {
            // Close runs first, so Closed has already undimmed the owner when onButtonClick fires;
            // true means button2 was pressed and false means button1.
            Close();
            onButtonClick?.Invoke(sender == button2);
        }
    }
}
