/*
 * Page that passes a board to its embedded ImuControl and reports itself to navigation with a
 * fixed title and no detail or menu item.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElraRia.Pages
{
    /// <summary>
    /// Interaction logic for BoardFilterPage.xaml
    /// </summary>
    public partial class BoardFilterPage : Page, IDisplayedContent
    {
        public BoardFilterPage(BoardItem board)
        {
            InitializeComponent();
            // This runs after InitializeComponent because ImuControl exists only once the XAML has
            // loaded.
            ImuControl.Board = board;
        }

        #region IDisplayedContent

        public string NavigationTitle { get => "Board Filter"; }

        public string NavigationDetail => null;

        public object MenuItem => null;

        public void ContentAppeared()
        {
        }

        public void ContentDisappeared()
        {
        }

        #endregion
    }
}
