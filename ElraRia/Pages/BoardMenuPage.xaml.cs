/*
 * Page that holds a board upload model and shows a main window toast for each upload result:
 * information on success, error on failure.
 */
using ElraRia.VM;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ElraRia.Pages
{
    /// <summary>
    /// Interaction logic for BoardMenuPage.xaml
    /// </summary>
    public partial class BoardMenuPage : Page
    {
        public BoardUploadModel<ImageSource> UploadModel { get; }

        public BoardMenuPage(BoardUploadModel<ImageSource> uploadModel)
        {
            UploadModel = uploadModel;

            InitializeComponent();

            // Subscribing in the constructor means every result raised after construction produces
            // a toast.
            UploadModel.Uploaded += UploadModel_Uploaded;
        }

        private void UploadModel_Uploaded(object sender, BoardUploadedEventArgs e)
        {
            if (e.IsSucceded)
                MainWindow.Current.ShowMessage("Saved configuration", ToastType.Information);
            else
                MainWindow.Current.ShowMessage("Failed to save configuration", ToastType.Error);
        }
    }
}
