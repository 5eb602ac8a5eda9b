/*
 * Lets the user assign a sensor type to each of ten sensor slots of one board, and choose the
 * board's orientation. Edits go to a BoardUserInfo built in the constructor from board.UserInfo,
 * and they are assigned back to the board only when the page disappears. A radio button picks the
 * slot held in sensorIndex. The combo box then shows and edits that slot's sensor, and each change
 * refreshes the ten name labels. The combo box list is built only in ContentAppeared, so the code
 * that syncs its selection does nothing before the page is first shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using SolvoMex.Base;

using ElraRia.VM;

namespace ElraRia
{
    /// <summary>
    /// Interaction logic for BoardPlacementView
    /// </summary>
    public partial class BoardPlacementView : Page, IDisplayedContent
    {
        /// <summary>
        /// Board whose title names the page; it receives userInfo in ContentDisappeared.
        /// </summary>
        readonly BoardItem board;
        readonly BoardUserInfo userInfo;
        /// <summary>
        /// Slot 0 to 9 currently being edited; it stays 0 until a sensor radio button is checked.
        /// </summary>
        int sensorIndex = 0;
        /// <summary>
        /// Combo box entries: a null-sensor entry at index 0, then one per possible sensor, so list
        /// positions equal the combo box's SelectedIndex.
        /// </summary>
        List<ExternalSensorModel> displayItems;

        public BoardPlacementView(BoardItem board)
        {
            this.board = board;

            this.userInfo = new BoardUserInfo(board.UserInfo);

            InitializeComponent();

            // Runs after InitializeComponent because it writes to the named text blocks that the
            // XAML creates.
            UpdateDescriptorUI();
        }

        public void ContentAppeared()
        {
            var items = ExternalSensorAssembly.PossibleSensors
                .Select(x => new ExternalSensorModel(x)).ToList();

            // The entry with no sensor stands for an empty slot: UpdateSensorTypesUI selects it
            // when the slot has no sensor, and choosing it removes the slot's pairing.
            items.Insert(0, new ExternalSensorModel(null));

            this.displayItems = items;
            this.SensorTypesComboBox.ItemsSource = items;
            UpdateSensorTypesUI();
            UpdateOrientationUI();
        }

        public void ContentDisappeared()
        {
            // Leaving the page is the only place where the board's settings are replaced by the
            // edited info.
            board.UserInfo = userInfo;
        }

        public object MenuItem => null;

        public string NavigationTitle => board.Title;
        
        public string NavigationDetail => "Usage scenarios";

        /// <summary>
        /// Maps a slot number to its label; numbers outside 0 to 9 give null, which
        /// UpdateDescriptorUI never asks for since it loops over 0 to 9.
        /// </summary>
        TextBlock SensorTextBlockAtIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return this.Sensor0TextBlock;

                case 1:
                    return this.Sensor1TextBlock;

                case 2:
                    return this.Sensor2TextBlock;

                case 3:
                    return this.Sensor3TextBlock;

                case 4:
                    return this.Sensor4TextBlock;

                case 5:
                    return this.Sensor5TextBlock;

                case 6:
                    return this.Sensor6TextBlock;

                case 7:
                    return this.Sensor7TextBlock;

                case 8:
                    return this.Sensor8TextBlock;

                case 9:
                    return this.Sensor9TextBlock;

                default:
                    return null;
            }
        }

        void UpdateDescriptorUI()
        {
            for (int i = 0; i < 10; i++)
            {
                var textBlock = SensorTextBlockAtIndex(i);
                var sensor = userInfo.SensorAssembly.TryFindSensor(i);
                // A slot with no sensor, or a sensor whose name is null, shows "None".
                textBlock.Text = sensor?.Name ?? "None";
            }
        }

        void UpdateSensorTypesUI()
        {
            // Skips calls made before the page reports IsInitialized, while the XAML is still
            // loading.
            if (!this.IsInitialized)
            {
                return;
            }

            if (this.displayItems == null)
            {
                return;
            }

            // A slot with no sensor yields null here, which equals the entry at index 0, so the
            // loop stops there and selects it.
            var sensor = this.userInfo.SensorAssembly.TryFindSensor(this.sensorIndex);

            int i = 0;
            foreach (var item in this.displayItems)
            {
                if (item.Sensor == sensor)
                {
                    break;
                }
                i += 1;
            }
            // When the index changes, WPF raises SelectionChanged, so the handler below writes the
            // shown entry back to the same slot.
            this.SensorTypesComboBox.SelectedIndex = i;
        }

        void UpdateOrientationUI()
        {
            if (!this.IsInitialized)
            {
                return;
            }

            // Only the button for the stored orientation is checked; any other value leaves both
            // buttons as they are.
            switch (this.userInfo.Orientation)
            {
                case BoardOrientation.Horizontal:
                    this.HorizontalOrientationButton.IsChecked = true;
                    break;

                case BoardOrientation.Vertical:
                    this.VerticalOrientationButton.IsChecked = true;
                    break;
            }
        }

        private void SensorTypesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = this.SensorTypesComboBox.SelectedItem as ExternalSensorModel;
            // SelectedItem is null when nothing is selected, and then nothing is stored.
            if (item == null)
            {
                return;
            }
            if (item.Sensor == null)
            {
                this.userInfo.SensorAssembly.RemoveIndex(this.sensorIndex);
            }
            else
            {
                // The sensor's Tag is the value the assembly pairs with the slot number.
                var position = item.Sensor.Tag;
                this.userInfo.SensorAssembly.Pair(this.sensorIndex, position);
            }

            // Refreshes all ten labels, since one slot's name may have changed.
            UpdateDescriptorUI();
        }

        /// <summary>
        /// Shared by the ten slot buttons: the sender tells which slot, and the combo box is then
        /// moved to that slot's current sensor.
        /// </summary>
        private void SensorRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender == this.Sensor0RadioButton)
            {
                this.sensorIndex = 0;
            } else if (sender == this.Sensor1RadioButton)
            {
                this.sensorIndex = 1;
            } else if (sender == this.Sensor2RadioButton)
            {
                this.sensorIndex = 2;
            } else if (sender == this.Sensor3RadioButton)
            {
                this.sensorIndex = 3;
            } else if (sender == this.Sensor4RadioButton)
            {
                this.sensorIndex = 4;
            } else if (sender == this.Sensor5RadioButton)
            {
                this.sensorIndex = 5;
            } else if (sender == this.Sensor6RadioButton)
            {
                this.sensorIndex = 6;
            } else if (sender == this.Sensor7RadioButton)
            {
                this.sensorIndex = 7;
            } else if (sender == this.Sensor8RadioButton)
            {
                this.sensorIndex = 8;
            } else if (sender == this.Sensor9RadioButton)
            {
                this.sensorIndex = 9;
            }

            UpdateSensorTypesUI();
        }

        void OrientationButton_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores Checked events raised before the page is initialized, such as during
            // InitializeComponent, so they do not change userInfo.
            if (!this.IsInitialized)
            {
                return;
            }

            if (sender == this.VerticalOrientationButton)
            {
                this.userInfo.Orientation = BoardOrientation.Vertical;
            } else if (sender == this.HorizontalOrientationButton)
            {
                this.userInfo.Orientation = BoardOrientation.Horizontal;
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }
    }
}
