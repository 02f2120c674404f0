using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace RentaZo.UserControls
{
    /// <summary>
    /// Shows image paths or URLs one at a time, with previous and next buttons.
    /// </summary>
    public partial class ResultListControl : UserControl
    {
        public delegate void FinishPage(bool isLast);
        public event FinishPage OnFinishPage;

        private List<string> items = new List<string>();
        private int index;

        public ResultListControl()
        {
            InitializeComponent();
        }

        public void setItems(List<string> items)
        {
            this.items = items;
            show(0);
        }

        private void show(int position)
        {
            index = position;
            // A path such as /Resources/x.png is a resource of the exe; a URL stays as it is.
            image.Source = index < items.Count ? new BitmapImage(new Uri(new Uri("pack://application:,,,/"), items[index])) : null;
            prevBtn.IsEnabled = index > 0;
            nextBtn.IsEnabled = index < items.Count - 1;
            OnFinishPage?.Invoke(index >= items.Count - 1);
        }

        private void prevClick(object sender, RoutedEventArgs e)
        {
            show(index - 1);
        }

        private void nextClick(object sender, RoutedEventArgs e)
        {
            show(index + 1);
        }
    }
}
