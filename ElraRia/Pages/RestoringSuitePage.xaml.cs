using System.Windows.Controls;

namespace ElraRia.Pages
{
  /// <summary>
  /// Interaction logic for RestoringSuitePage.xaml
  /// </summary>
  public partial class RestoringSuitePage : Page
  {
    /// <summary>
    /// The page has no code-behind state; everything it shows is defined in the XAML.
    /// </summary>
    public RestoringSuitePage()
    {
      this.InitializeComponent();
    }
  }
}
