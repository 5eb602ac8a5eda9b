/*
 * WPF page code-behind that keeps the caller's FingerCalibrationModel in a get-only property.
 */
using System.Windows.Controls;

namespace ElraRia.Pages
{
  using ElraRia.VM;

  /// <summary>
  /// Interaction logic for FingerCalibrationPage.xaml
  /// </summary>
  public partial class FingerCalibrationPage : Page
  {
    #region Properties

    public FingerCalibrationModel Model { get; }
    #endregion

    #region Construction

    public FingerCalibrationPage(FingerCalibrationModel model)
    {
      // Model is set before InitializeComponent, so it is already assigned when the XAML loads.
      this.Model = model;
      this.InitializeComponent();
    }

    #endregion
  }
}
