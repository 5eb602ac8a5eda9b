using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolvoMex.Base;
using SolvoMex.Net.Board;

namespace ElraRia.Pages
{
    /// <summary>
    /// Edits one key trigger: enabled, target, value range, limit, repeat delay and key. Raises
    /// PropertyChanged(Trigger) when it is set and on every edit.
    /// </summary>
    public partial class TriggerControl : UserControl, INotifyPropertyChanged
    {
        private Trigger trigger = Trigger.Empty;
        private bool isUpdating;

        public event PropertyChangedEventHandler PropertyChanged;

        public TriggerControl()
        {
            InitializeComponent();
            TargetComboBox.ItemsSource = Enum.GetValues(typeof(KeyTarget));
            UpdateUI();
        }

        public Trigger Trigger
        {
            get => trigger;
            set
            {
                trigger = value;
                UpdateUI();
                NotifyTriggerChanged();
            }
        }

        public string ValueDetailText
        {
            get => ValueDetailTextBlock.Text;
            set => ValueDetailTextBlock.Text = value;
        }

        public long ValueRangeStart
        {
            get => ValueRangeSlider.RangeStart;
            set => ValueRangeSlider.RangeStart = value;
        }

        public long ValueRangeStop
        {
            get => ValueRangeSlider.RangeStop;
            set => ValueRangeSlider.RangeStop = value;
        }

        public bool ValueRangeDividerHidden
        {
            get => ValueRangeSlider.IsDividerHidden;
            set => ValueRangeSlider.IsDividerHidden = value;
        }

        public RangeMode ValueRangeMode
        {
            get => ValueRangeSlider.Mode;
            set => ValueRangeSlider.Mode = value;
        }

        public bool IsLimitEnabled
        {
            get => LimitTextBox.IsEnabled;
            set => LimitTextBox.IsEnabled = value;
        }

        private void UpdateUI()
        {
            isUpdating = true;
            EnabledCheckBox.IsChecked = trigger.IsEnabled;
            TargetComboBox.SelectedItem = trigger.Target;
            ValueRangeSlider.RangeStartSelected = trigger.MinValue;
            ValueRangeSlider.RangeStopSelected = trigger.MaxValue;
            LimitTextBox.Text = trigger.Limit.ToString();
            RepeatDelayTextBox.Text = ((long)trigger.RepeatDelay).ToString();
            var keys = trigger.Keys;
            KeyTextBox.Text = keys != null && keys.Length > 0 ? ((KeyboardHidKey)keys[0]).GetKey().ToString() : "";
            isUpdating = false;
        }

        private void Input_Changed(object sender, RoutedEventArgs e)
        {
            if (isUpdating || !IsInitialized)
            {
                return;
            }
            trigger.IsEnabled = EnabledCheckBox.IsChecked == true;
            if (TargetComboBox.SelectedItem is KeyTarget target)
            {
                trigger.Target = target;
            }
            if (byte.TryParse(LimitTextBox.Text, out byte limit))
            {
                trigger.Limit = limit;
            }
            if (double.TryParse(RepeatDelayTextBox.Text, out double delay))
            {
                trigger.RepeatDelay = delay;
            }
            NotifyTriggerChanged();
        }

        private void ValueRangeSlider_RangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }
            trigger.MinValue = e.RangeStartSelected;
            trigger.MaxValue = e.RangeStopSelected;
            NotifyTriggerChanged();
        }

        private void KeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var hidKey = key.GetHidKey();
            e.Handled = true;
            // A key with no board code is not stored.
            if (hidKey != KeyboardHidKey.None)
            {
                trigger.WritePrimaryKey((short)hidKey);
                KeyTextBox.Text = key.ToString();
                NotifyTriggerChanged();
            }
        }

        private void NotifyTriggerChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(KeyTriggerControlProperty.Trigger));
        }
    }
}
