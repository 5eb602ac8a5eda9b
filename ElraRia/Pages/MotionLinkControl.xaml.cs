/*
 * Edits an array of motion links in a WPF user control, one link at a time. The caller sets Board,
 * EnclosureProviders, Descriptors and MotionLinks. The type combo box picks an enclosure provider,
 * whose enclosures fill the axis combo box. The axis combo box's index picks both the link and the
 * enclosure whose Value becomes that link's virtual axis. Loading a link matches its real axis to
 * a descriptor and pushes its state into the check boxes, slider, orientation buttons and looping
 * video, with isUpdating set; user edits and axis detection change the link in place and raise
 * PropertyChanged for MotionLinks.
 */
using SolvoMex.Base;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElraRia.VM;

namespace ElraRia.Pages
{
    /// <summary>
    /// Interaction logic for MotionLinkControl.xaml
    /// </summary>
    public partial class MotionLinkControl : UserControl, INotifyPropertyChanged
    {
        private BoardMotionLink[] motionLinks;
        /// <summary>
        /// Set while values are pushed from a link into the controls; the Checked and ValueChanged
        /// handlers do nothing while it is true, so loading a link does not write back through
        /// them.
        /// </summary>
        private bool isUpdating;
        /// <summary>
        /// Position in both motionLinks and the selected provider's enclosures, taken from
        /// AxesComboBox, so it is -1 when nothing is selected.
        /// </summary>
        private int selectedMotionLinkIndex;
        /// <summary>
        /// Index into EnclosureProviders, taken from TypesComboBox.
        /// </summary>
        private int selectedEnclosureProviderIndex;
        private IReadOnlyList<MotionLinkDescriptor> descriptors;

        /// <summary>
        /// Passed to MotionLinkDetector when axis detection starts.
        /// </summary>
        public BoardItem Board;
        /// <summary>
        /// Must be set before ContentAppeared; while it is null ContinueMotionLinkSelection does
        /// nothing.
        /// </summary>
        public IReadOnlyList<IEnclosureProvider> EnclosureProviders;

        public event PropertyChangedEventHandler PropertyChanged;

        public BoardMotionLink[] MotionLinks
        {
            get => motionLinks;
            set
                {
                    // The flag spans the whole load because ContinueMotionLinkSelection sets
                    // control values that would otherwise fire the edit handlers.
                    isUpdating = true;
                    motionLinks = value;
                    ContinueMotionLinkSelection();
                    isUpdating = false;
                }
        }

        public IReadOnlyList<MotionLinkDescriptor> Descriptors
        {
            get => descriptors;
            set
                {
                    isUpdating = true;
                    descriptors = value;
                    // Needs at least three descriptors: the first three label the X, Y and Z
                    // buttons, and UpdateUIForDescriptor only handles indexes 0 to 2.
                    OrientationXButton.Content = descriptors[0].Title;
                    OrientationYButton.Content = descriptors[1].Title;
                    OrientationZButton.Content = descriptors[2].Title;
                    ContinueMotionLinkSelection();
                    isUpdating = false;
                }
        }

        public MotionLinkControl()
        {
            InitializeComponent();

            // Loops the orientation video by rewinding to zero and playing again each time it
            // ends.
            VideoControl.MediaEnded += delegate 
                {
                    VideoControl.Position = TimeSpan.FromSeconds(0);
                    VideoControl.Play();
                };
        }

        public void ContentAppeared()
        {
            // Setting index 0 runs TypesComboBox_SelectionChanged when the selection actually
            // changes, which fills the axis combo box and so loads the first link.
            TypesComboBox.ItemsSource = EnclosureProviders;
            TypesComboBox.SelectedIndex = 0;

            // The provider chooser is shown only when there is a choice; with one provider it
            // stays hidden but still supplies the enclosures.
            if (EnclosureProviders.Count >= 2)
                {
                    TypesComboBox.Visibility = Visibility.Visible;
                    TypesImage.Visibility = Visibility.Visible;
                }
            else
                {
                    TypesComboBox.Visibility = Visibility.Hidden;
                    TypesImage.Visibility = Visibility.Hidden;
                }

            VideoControl.Play();
        }

        public void ContentDisappeared()
        {
            VideoControl.Stop();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the position of the first descriptor with the same axis mode whose axis is
        /// parallel to the link's, or NotFoundIndex. The absolute dot product accepts both
        /// directions: a link axis (0,0,-1) against a descriptor axis (0,0,1) gives |-1| = 1 and
        /// matches, and the sign is shown separately by the direction check box. Closeness to 1 is
        /// judged by Arithmetic.IsEqual with a tolerance of 0.05.
        /// </summary>
        private int IndexOfDescriptor()
        {
            var index = 0;
            var motionLink = motionLinks[selectedMotionLinkIndex];

            foreach (var descriptor in descriptors)
                {
                    var similarity = Math.Abs(Vector3f.Dot(descriptor.RealAxis, motionLink.RealAxis));

                    if (motionLink.AxisMode == descriptor.Mode && Arithmetic.IsEqual(similarity, 1, 0.05))
                        {
                            return index;
                        }
                    index++;
                }
            return Arithmetic.NotFoundIndex;
        }

        private void ContinueMotionLinkSelection()
        {
            // No link is loaded until links and providers are both present and a link is selected;
            // a selection of -1 from an empty axis combo box ends here.
            if (motionLinks == null || EnclosureProviders == null || selectedMotionLinkIndex < 0)
                return;

            var isAxisChanged = false;
            var descriptorIndex = IndexOfDescriptor();

            // A link whose axis matches no descriptor is reset to the first descriptor's axis and
            // mode in the positive direction, and counted as a change so listeners see the
            // rewrite.
            if (descriptorIndex == Arithmetic.NotFoundIndex)
                {
                    descriptorIndex = 0;
                    UpdateSelectedLinkForDescriptor(descriptorIndex);
                    isAxisChanged = true;
                }

            var motionLink = motionLinks[selectedMotionLinkIndex];

            StateCheckBox.IsChecked = motionLink.IsEnabled;
            // Factor is stored as a fraction and shown as a percentage clamped to the slider's
            // top, so a factor of 0.75 shows as 75.
            FactorSlider.Value      = Math.Min(FactorSlider.Maximum, motionLink.Factor * 100);

            // The enclosure at the link's own position supplies the virtual axis, so links and
            // enclosures are paired by position and the provider needs more enclosures than the
            // selected index.
            var virtualAxis = EnclosureProviders[selectedEnclosureProviderIndex].Enclosures.ToArray()[selectedMotionLinkIndex].Value;

            // The value is written back only when it differs, so re-pairing an already paired link
            // does not by itself raise PropertyChanged.
            if (motionLink.VirtualAxis != virtualAxis)
                {
                    motionLink.VirtualAxis  = virtualAxis;
                    motionLinks[selectedMotionLinkIndex] = motionLink;

                    isAxisChanged = true;
                }

            UpdateUIForDescriptor(descriptorIndex);

            if (isAxisChanged)
                {
                    NotifyPropertyChanged(nameof(MotionLinks));
                }
        }

        /// <summary>
        /// Overwrites the selected link's real axis and mode with the descriptor's, in the
        /// descriptor's own direction, and stores the changed link back at its index.
        /// </summary>
        private void UpdateSelectedLinkForDescriptor(int descriptorIndex)
        {
            var motionLink = motionLinks[selectedMotionLinkIndex];

            motionLink.RealAxis = descriptors[descriptorIndex].RealAxis;
            motionLink.AxisMode = descriptors[descriptorIndex].Mode;

            motionLinks[selectedMotionLinkIndex] = motionLink;
        }

        /// <summary>
        /// The direction box is ticked when the link's axis points opposite the descriptor's, the
        /// descriptor's video is loaded, and the matching orientation button is checked. Indexes
        /// above 2 throw, so only the first three descriptors can be shown.
        /// </summary>
        private void UpdateUIForDescriptor(int descriptorIndex)
        {
            var motionLink   = motionLinks[selectedMotionLinkIndex];
            var descriptor   = descriptors[descriptorIndex];

            DirectionCheckBox.IsChecked = motionLink.RealAxis.IsOpposite(descriptor.RealAxis);
            VideoControl.Source         = descriptor.MediaUri;

            switch (descriptorIndex)
            {
                case 0:
                    OrientationXButton.IsChecked = true;
                    break;
                case 1:
                    OrientationYButton.IsChecked = true;
                    break;
                case 2:
                    OrientationZButton.IsChecked = true;
            break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs MotionLinkDetector against Board with an array copy of the descriptors and shows
        /// its progress in the detector container; the handler is attached before Start so no
        /// change is missed.
        /// </summary>
        private  void FindAxisButton_Click(object sender, RoutedEventArgs e)
        {
            DetectorContainer.Visibility = Visibility.Visible;

            var detector       = new MotionLinkDetector(Board, descriptors.ToArray());

            detector.PropertyChanged += delegate (object o, PropertyChangedEventArgs args)
                {
                    var descriptorIndex = Arithmetic.NotFoundIndex;
                    switch (args.PropertyName)
                    {
                        case nameof(detector.Progress):
                                // Progress is a fraction scaled by the bar's range: with a 0 to
                                // 100 bar, progress 0.4 gives 40.
                                DetectionBar.Value = (DetectionBar.Maximum - DetectionBar.Minimum) * detector.Progress;
                                return;
                        case nameof(detector.Status):
                            switch (detector.Status)
                                    {
                                        case ValueTrackerStatus.Progress:
                                        break;
                                        case ValueTrackerStatus.Ended:
                                            DetectorContainer.Visibility = Visibility.Collapsed;

                                            // A detected value is a descriptor index; the link
                                            // takes that descriptor's axis and mode in the
                                            // positive direction and the controls are updated to
                                            // match. A null value leaves the link unchanged and
                                            // shows an error toast.
                                            if (detector.DetectedValue != null)
                                                {
                                                    descriptorIndex = (int)detector.DetectedValue;
                                                    UpdateSelectedLinkForDescriptor(descriptorIndex);
                                                    UpdateUIForDescriptor(descriptorIndex);
                                                    
                                                    var message = "Successfully detected device orientation";
                                                    MainWindow.Current.ShowMessage(message, ToastType.Confirmation);
                                                }
                                            else
                                                {
                                                    var message = "Unable to detect device orientation";
                                                    MainWindow.Current.ShowMessage(message, ToastType.Error);
                                                }
                                        break;
                                    }
                        break;
                    }
                };

            detector.Start();
        }

        /// <summary>
        /// Copies the check box state into the selected link; an indeterminate (null) state counts
        /// as disabled.
        /// </summary>
        private void StateCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (IsInitialized && !isUpdating)
                {
                    var motionLink = motionLinks[selectedMotionLinkIndex];
                    motionLink.IsEnabled = StateCheckBox.IsChecked == true;
                    motionLinks[selectedMotionLinkIndex] = motionLink;

                    NotifyPropertyChanged(nameof(MotionLinks));
                }
        }

        /// <summary>
        /// Rebuilds the selected link's axis from the checked orientation button and the direction
        /// box: with Y checked and the box ticked, the link gets the negation of descriptor 1's
        /// axis, plus that descriptor's mode. With no button checked the first descriptor is used.
        /// </summary>
        private void RealAxisElements_Checked(object sender, RoutedEventArgs e)
        {
            if (IsInitialized && !isUpdating)
                {
                    int index;
                    var negated = DirectionCheckBox.IsChecked == true;

                    if (OrientationXButton.IsChecked == true)
                        {
                            index = 0;
                        }
                    else if (OrientationYButton.IsChecked == true)
                        {
                            index = 1;
                        }
                    else if (OrientationZButton.IsChecked == true)
                        {
                            index = 2;
                        }
                    else
                        {
                            index = 0;
                        }

                    var motionAxis     = descriptors[index];
                    var motionLink     = motionLinks[selectedMotionLinkIndex];
                    motionLink.RealAxis = negated? motionAxis.RealAxis.Negated() : motionAxis.RealAxis;
                    motionLink.AxisMode = motionAxis.Mode;
                    motionLinks[selectedMotionLinkIndex] = motionLink;

                    NotifyPropertyChanged(nameof(MotionLinks));
                    // The video follows the chosen orientation only; the direction box does not
                    // change it.
                    VideoControl.Source = motionAxis.MediaUri;
                }
        }

        private void FactorSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsInitialized && !isUpdating)
                {
                    var motionLink = motionLinks[selectedMotionLinkIndex];
                    // Converts the slider's percentage back to a fraction, so 150 becomes a factor
                    // of 1.5.
                    motionLink.Factor = (float) FactorSlider.Value / 100.0F;
                    motionLinks[selectedMotionLinkIndex] = motionLink;
                

                    NotifyPropertyChanged(nameof(MotionLinks));
                }
        }

        private void AxesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsInitialized)
                {
                    // The selected index is used directly as the index into the links array. The
                    // link's values are loaded into the controls without being written back.
                    selectedMotionLinkIndex = AxesComboBox.SelectedIndex;
                    isUpdating = true;
                    ContinueMotionLinkSelection();
                    isUpdating = false;
                }
        }

        /// <summary>
        /// Switching provider replaces the axis list with that provider's enclosures and selects
        /// the first one, which reloads the link at that position with its virtual axis from the
        /// new provider.
        /// </summary>
        private void TypesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsInitialized)
            {
                selectedEnclosureProviderIndex = TypesComboBox.SelectedIndex;
                var enclosureProvider        = EnclosureProviders[selectedEnclosureProviderIndex];

                AxesComboBox.ItemsSource     = enclosureProvider.Enclosures;
                AxesComboBox.SelectedIndex   = 0;
            }
        }
    }
}
