/*
 * A WPF page for editing five barometer triggers of one board while showing the live barometer
 * value. The combo box picks a trigger index, and TriggerPanel shows that trigger; panel edits
 * replace it in a local BarometerSetup. That setup is written to the board when it raises
 * DataRequested and after the barometer stream is released in ContentDisappeared.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SolvoMex.Base;
using SolvoMex.Net.Board;


using ElraRia.Pages;

namespace ElraRia
{
	public partial class BarometerSetupView: Page, IDisplayedContent
	{
		// MARK: Fields
		private readonly BoardItem board;
		private readonly BarometerSetup setup;

		/// <summary>
		/// Selected trigger, kept below 5 by GetTriggerIndex.
		/// </summary>
		private int triggerIndex;



		// MARK: Properties
		public object MenuItem => null;
		public string NavigationTitle => this.board.Title;
		public string NavigationDetail => "Barometer Setup";



		 // MARK: Constructors
		public BarometerSetupView(BoardItem board)
		{
			this.board = board;
			// Edits go to this instance and reach the board only through the assignments in
			// Board_DataRequested and ContentDisappeared.
			this.setup = new BarometerSetup(board.BarometerSetup);

			InitializeComponent();
			this.UpdateAxisLiveValueUI(0);
			this.TriggerPanel.ConfigureForBarometerTrigger();
			this.TriggerPanel.PropertyChanged += TriggerPanel_PropertyChanged;

			this.TriggerComboBox.ItemsSource = new[] { "Trigger 1", "Trigger 2", "Trigger 3", "Trigger 4", "Trigger 5" };
			// Changing the selection to 0 raises SelectionChanged, which loads trigger 0 into the
			// panel.
			this.TriggerComboBox.SelectedIndex = 0;
		}



		// MARK: Methods
		public async void ContentAppeared()
		{
			this.board.DataRequested += this.Board_DataRequested;
			await this.board.RequestStreamAsync(BoardStreamType.Barometer);
			// Attached only after the stream request completes.
			this.board.Stream += this.BoardPeripheral_BoardStream;
		}

		public async void ContentDisappeared()
		{
			this.board.Stream -= this.BoardPeripheral_BoardStream;
			this.board.DataRequested -= this.Board_DataRequested;
			await this.board.ReleaseStreamAsync(BoardStreamType.Barometer);

			this.board.BarometerSetup = setup;
		}



		// MARK: UI
		private void UpdateTriggerUI()
		{
			var trigger = setup.Triggers[triggerIndex];
			this.TriggerPanel.SetBarometerTrigger(trigger);
		}

		private void UpdateTriggerModel()
		{
			var triggers = setup.Triggers.ToArray();
			var trigger = this.TriggerPanel.BarometerTrigger();
			// Replaces only the selected trigger in a copied array, then reassigns the whole
			// array.
			triggers[triggerIndex] = trigger;

			setup.Triggers = triggers;
		}


		private void UpdateAxisLiveValueUI(float liveValue)
		{
			LiveValueProgressBar.Value = liveValue;
			// Without a precision, "F" uses the current culture's default number of decimals.
			LiveValueValueTextBlock.Text = $"{liveValue:F} cm";
		}



		// MARK: Helpers
		private int GetTriggerIndex(int selectedIndex)
		{
			// Five triggers exist, matching the five combo items.
			if (selectedIndex >= 5)
				throw new IndexOutOfRangeException();

			return selectedIndex;
		}



		// MARK: Actions
		private void TriggerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var comboBox = sender as ComboBox;
			triggerIndex = this.GetTriggerIndex(comboBox.SelectedIndex);

			this.UpdateTriggerUI();
		}

		private void BoardPeripheral_BoardStream(object sender, BoardStreamEventArgs e)
		{
			// Events for other stream types are ignored.
			if (e.StreamType != BoardStreamType.Barometer) return;

			// Runs the update on the UI thread and blocks the raising thread until it finishes.
			this.Dispatcher.Invoke(() => {
				var args = e as BoardFloatValueEventArgs;
				this.UpdateAxisLiveValueUI(args.Value);
			});
		}

		private void Board_DataRequested(BoardItem sender)
		{
			this.board.BarometerSetup = setup;
		}

		private void TriggerPanel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(TriggerControl.Trigger))
			{
				this.UpdateTriggerModel();
			}
		}
	}
}
