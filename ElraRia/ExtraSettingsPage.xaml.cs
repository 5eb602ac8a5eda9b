/*
 * Lets the user edit a board's sensor slots and orientation on a BoardUserInfo built from the
 * board's user info, which is assigned back to the board only when the page disappears. The
 * constructor fills ten slot labels. ContentAppeared builds the sensor-type list and syncs the
 * combo box and orientation buttons. The radio buttons pick which slot the combo box edits through
 * the shared sensorIndex. Choosing a type pairs or clears that slot and relabels every slot, while
 * the IMU button opens a filter page for the same board.
 */
using SolvoMex.Base;
using ElraRia.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ElraRia.VM;

namespace ElraRia
{
    /// <summary>
    /// Interaction logic for ExtraSettingsPage.xaml
    /// </summary>
    public partial class ExtraSettingsPage : Page, IDisplayedContent, System.ComponentModel.INotifyPropertyChanged
    {
        readonly BoardItem board;
        public BoardItem Board => board;
        readonly BoardUserInfo userInfo;
        /// <summary>
        /// Slot (0 to 9) that the combo box currently edits; it stays 0 until a sensor radio button
        /// is checked.
        /// </summary>
        int sensorIndex;
        /// <summary>
        /// Null until ContentAppeared runs. Row 0 is the empty entry, so combo row i holds
        /// PossibleSensors[i - 1].
        /// </summary>
        List<ExternalSensorModel> displayItems;

        public ExtraSettingsPage(BoardItem board)
        {
            this.board = board;
            this.userInfo = new BoardUserInfo(board.UserInfo);
            this.InitializeComponent();
            this.UpdateDescriptorUI();
        }

        public void ContentAppeared()
        {
            var displayItems = ExternalSensorAssembly.PossibleSensors.Select(x => new ExternalSensorModel(x)).ToList();
            // The entry with a null sensor stands for an empty slot; selecting it removes the
            // slot's pairing instead of pairing a type.
            displayItems.Insert(0, new ExternalSensorModel(null));
            this.displayItems = displayItems;
            SensorTypesComboBox.ItemsSource = displayItems;
            UpdateSensorTypesUI();
            UpdateOrientationUI();
        }

        public void ContentDisappeared()
        {
            // Edits made on this page reach the board only through this assignment.
            board.UserInfo = userInfo;
        }

        public object MenuItem => null;
        public string NavigationTitle => board.Title;
        public string NavigationDetail => "Usage scenarios";

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private TextBlock SensorTextBlockAtIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return Sensor0TextBlock;
                case 1:
                    return Sensor1TextBlock;
                case 2:
                    return Sensor2TextBlock;
                case 3:
                    return Sensor3TextBlock;
                case 4:
                    return Sensor4TextBlock;
                case 5:
                    return Sensor5TextBlock;
                case 6:
                    return Sensor6TextBlock;
                case 7:
                    return Sensor7TextBlock;
                case 8:
                    return Sensor8TextBlock;
                case 9:
                    return Sensor9TextBlock;
                default:
                    return null;
            }
        }
        private void UpdateDescriptorUI()
        {
            // The bound of 10 matches the cases in SensorTextBlockAtIndex; a larger bound would
            // get a null TextBlock and throw when setting Text.
            for (int i = 0; i < 10; i++)
            {
                var textBlock = SensorTextBlockAtIndex(i);
                var sensor = userInfo.SensorAssembly.TryFindSensor(i);
                textBlock.Text = sensor?.Name ?? "None";
            }
        }

        private void UpdateSensorTypesUI()
        {
            // Returns early until the page is initialized, since the radio button handler can call
            // this before the controls are ready.
            if (!IsInitialized)
                return;
            // Before ContentAppeared there is no list to match against, so the selection is left
            // alone.
            if (displayItems == null)
                return;
            var sensor = userInfo.SensorAssembly.TryFindSensor(this.sensorIndex);
            // Finds the row whose sensor equals the slot's sensor; an empty slot gives a null
            // sensor, which matches the null entry at row 0. For example, if the slot holds
            // PossibleSensors[2], the loop stops at row 3.
            int rowIndex = 0;
            foreach (var item in displayItems)
            {
                if (item.Sensor == sensor)
                    break;
                rowIndex += 1;
            }
            // A changed index raises SelectionChanged, which pairs the same sensor again and
            // refreshes the labels.
            SensorTypesComboBox.SelectedIndex = rowIndex;
        }
        private void UpdateOrientationUI()
        {
            if (!IsInitialized)
                return;
            switch (userInfo.Orientation)
            {
                case BoardOrientation.Horizontal:
                    HorizontalOrientationButton.IsChecked = true;
                    break;
                case BoardOrientation.Vertical:
                    VerticalOrientationButton.IsChecked = true;
                    break;
            }
        }

        private void SensorTypesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SensorTypesComboBox.SelectedItem is ExternalSensorModel model)
            {
                // A null sensor means the leading "none" row was chosen.
                if (model.Sensor == null)
                {
                    userInfo.SensorAssembly.RemoveIndex(sensorIndex);
                }
                else
                {
                    var sensorType = model.Sensor.Tag;
                    // The slot is paired by the sensor's Tag, not by the model object.
                    userInfo.SensorAssembly.Pair(sensorIndex, sensorType);
                }
                // Every label is rewritten, because any slot's text may have changed.
                UpdateDescriptorUI();
            }
        }
        private void SensorRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender == Sensor0RadioButton)
                sensorIndex = 0;
            else if (sender == Sensor1RadioButton)
                sensorIndex = 1;
            else if (sender == Sensor2RadioButton)
                sensorIndex = 2;
            else if (sender == Sensor3RadioButton)
                sensorIndex = 3;
            else if (sender == Sensor4RadioButton)
                sensorIndex = 4;
            else if (sender == Sensor5RadioButton)
                sensorIndex = 5;
            else if (sender == Sensor6RadioButton)
                sensorIndex = 6;
            else if (sender == Sensor7RadioButton)
                sensorIndex = 7;
            else if (sender == Sensor8RadioButton)
                sensorIndex = 8;
            else if (sender == Sensor9RadioButton)
                sensorIndex = 9;
            // After switching slots, the combo box is moved to the type already stored in the new
            // slot.
            UpdateSensorTypesUI();
        }

        private void OrientationButton_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores Checked events raised before initialization so that they do not overwrite
            // the stored orientation.
            if (!IsInitialized)
                return;
            if (sender == VerticalOrientationButton)
                userInfo.Orientation = BoardOrientation.Vertical;
            else if (sender == HorizontalOrientationButton)
                userInfo.Orientation = BoardOrientation.Horizontal;
            else
                throw new IndexOutOfRangeException();
        }

        private void ImuButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Current.Push(new BoardFilterPage(this.board));
        }
    }
}
