/*
 * Page that keeps a finger setup model and, when its button is clicked, opens a fingers setup page
 * on that same model by pushing it onto the main window.
 */
using ElraRia.VM;
using System.Windows;
using System.Windows.Controls;

namespace ElraRia.Pages
{
    /// <summary>
    /// Interaction logic for OverallFingerStateButton.xaml
    /// </summary>
    public partial class OverallFingerStateButton : Page
    {
        private readonly FingerSetupModel model;

        public OverallFingerStateButton(FingerSetupModel model)
        {
            this.model = model;

            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each click builds a new page, and every such page shares the one model passed in.
            IDisplayedContent displayedContent = new FingersSetupPage(model);

            MainWindow.Current.Push(displayedContent);
        }
    }
}
