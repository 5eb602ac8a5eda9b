/*
 * Page that raises its click on the scan button as a Scan event, so whoever subscribes decides
 * what scanning does.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ElraRia.Pages
{
    /// <summary>
    /// Interaction logic for BoardScanPage.xaml
    /// </summary>
    public partial class BoardScanPage : Page
    {
        public event BoardScanEventHandler Scan;

        public BoardScanPage()
        {
            InitializeComponent();
        }

        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional call means a click with no subscribers does nothing.
            this.Scan?.Invoke(this, new EventArgs());
        }
    }
}
