/*
 * A WPF page for setting up acceleration triggers on one board. The user picks an axis descriptor,
 * edits a key trigger for it in TriggerPanel, or calibrates the trigger's minimum from a detection
 * run, while the live acceleration along that axis is shown. All edits go into a local
 * AccelerationSetup, which is written to the board when the board raises DataRequested and when
 * the page disappears. Each descriptor owns two adjacent TriggerLinks, at descriptorIndex*2 and
 * descriptorIndex*2+1, bound to its axis and to the negated axis. ContentAppeared subscribes and
 * requests the acceleration stream, and ContentDisappeared unsubscribes, releases the stream and
 * stores the setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using SolvoMex.Base;
using SolvoMex.Net.Board;

using ElraRia.VM;

using ElraRia.Pages;

namespace ElraRia
{
	public partial class AccelerationSetupView: Page, IDisplayedContent
	{
		// MARK: Sub-classes
		private enum Warning
		{
			Success,
			StreamFailure
		}



		// MARK: Fields
		private readonly BoardItem board;
		private readonly AccelerationSetup setup;

		/// <summary>
		/// Index into descriptors; doubled, it is the first of the two TriggerLinks owned by that
		/// descriptor.
		/// </summary>
		private int descriptorIndex;
		private int triggerIndex;

		/// <summary>
		/// Combo box items are these titles in the same order, so SelectedIndex maps directly onto
		/// this list.
		/// </summary>
		private IReadOnlyList<AccelerationDescriptor> descriptors;



		// MARK: Properties
		public object MenuItem => null;
		public string NavigationTitle => this.board.Title;
		public string NavigationDetail => "Acceleration Setup";



		// MARK: Constructors
		public AccelerationSetupView(BoardItem board)
		{
			this.board = board;
			// A new instance built from the board's setup; edits reach the board only through the
			// assignments in Board_DataRequested and ContentDisappeared.
			this.setup = new AccelerationSetup(board.AccelerationSetup);
			this.descriptors = new AccelerationDescriptorProvider(board).Descriptors();

			this.InitializeComponent();
			this.UpdateAxesImageUI();
			// Shows a zero reading for descriptor 0 before any stream data arrives; this needs
			// descriptors loaded above and non-empty.
			this.UpdateAxisLiveValueUI(Vector3f.Zero);
			this.TriggerPanel.ConfigureForAccelerationTrigger();
			this.TriggerPanel.PropertyChanged += this.TriggerPanel_PropertyChanged;

			this.AxisComboBox.ItemsSource = this.descriptors.Select(x => x.Title).ToArray();
			// Changing the selection from none to 0 raises SelectionChanged, which prepares
			// descriptor 0's link pair and loads its trigger into the panel.
			this.AxisComboBox.SelectedIndex = 0;
			this.UpdateWarningUI(Warning.Success);
		}



		// MARK: Methods
		public async void ContentAppeared()
		{
			this.board.DataRequested += this.Board_DataRequested;
			try
			{
				// If this throws, the Stream handler is never attached and the warning is shown
				// instead.
				await this.board.RequestStreamAsync(BoardStreamType.Acceleration);
				this.board.Stream += this.BoardPeripheral_BoardStream;
				
				this.UpdateWarningUI(Warning.Success);
			}
			catch
			{
				this.UpdateWarningUI(Warning.StreamFailure);
			}
		}

		public async void ContentDisappeared()
		{
			try
			{
				// Handlers are removed before the stream is released; if the release throws, the
				// setup assignment below is skipped.
				this.board.Stream -= this.BoardPeripheral_BoardStream;
				this.board.DataRequested -= this.Board_DataRequested;
				await this.board.ReleaseStreamAsync(BoardStreamType.Acceleration);

				this.board.AccelerationSetup = this.setup;
				
				this.UpdateWarningUI(Warning.Success);
			}
			catch
			{
				this.UpdateWarningUI(Warning.StreamFailure);
			}
		}



		// MARK: UI
		private void UpdateWarningUI(Warning warning)
		{
			switch (warning)
			{
				case Warning.Success:
					this.WarningPanel.Visibility = Visibility.Collapsed;
					break;

				case Warning.StreamFailure:
					this.WarningTextBlock.Text = "Engine was not able to start listening stream. Please try to reconnect your board.";
					this.WarningPanel.Visibility = Visibility.Visible;
					break;
			}
		}

		private void UpdateTriggerUI()
		{
			// Reads only the first link of the pair; UpdateTriggerModel and calibration write the
			// same trigger to both links.
			var trigger = setup.TriggerLinks[descriptorIndex * 2].GetKeyTrigger(triggerIndex);
			this.TriggerPanel.SetAccelerationTrigger(trigger);
		}

		private void UpdateDescriptorUI()
		{
			var axis = descriptors[descriptorIndex];
			var links = setup.TriggerLinks.ToArray();
			// Link 2k gets the axis as is, and link 2k+1 gets it negated, so one descriptor reacts
			// in both directions.
			float[] multipliers = { 1, -1 };

			for (var i = 0; i < 2; i++)
			{
				var link = links[descriptorIndex * 2 + i];
				link.RealAxis = axis.RealAxis * multipliers[i];

				for (var n = 0; n < BoardDescriptor.AccelTriggersCount; n++)
				{
					var trigger = link.GetKeyTrigger(n);
					// Runs on every axis selection, resetting the maximum of every key trigger on
					// both links to 32.
					trigger.MaxValue = 32;
					link.SetKeyTrigger(trigger, n);
				}

				links[descriptorIndex * 2 + i] = link;
			}

			// Entries are edited in a copied array and written back as a whole through the
			// TriggerLinks setter.
			setup.TriggerLinks = links;
		}

		private void UpdateTriggerModel()
		{
			var links = setup.TriggerLinks.ToArray();
			// Already converted from the panel's mG to model units by the extension method.
			var trigger = this.TriggerPanel.AccelerationTrigger();

			for (var i = 0; i < 2; i++)
			{
				var link = links[descriptorIndex * 2 + i];
				link.SetKeyTrigger(trigger, triggerIndex);
				// Both links' enabled flag follows the edited trigger's flag.
				link.IsEnabled = trigger.IsEnabled;
				links[descriptorIndex * 2 + i] = link;
			}

			setup.TriggerLinks = links;
		}

		private void UpdateAxisLiveValueUI(Vector3f acceleration)
		{
			var descriptor = descriptors[descriptorIndex];
			// Example: a projection of 0.25 gives 250, shown as "250 mG" and as the progress bar
			// value.
			var value = descriptor.ProjectValue(acceleration) * 1000;

			LiveValueProgressBar.Value = value;
			LiveValueValueTextBlock.Text = $"{value:F0} mG";
		}

		private void UpdateAxesImageUI()
		{
			string path = null;

			// Left positions share one image and right positions share another.
			switch (board.Position)
			{
				case BoardPosition.LeftSensor:
				case BoardPosition.LeftGlove:
					path = "left-acceleration.jpg";
					break;
				case BoardPosition.RightSensor:
				case BoardPosition.RightGlove:
					path = "right-acceleration.jpg";
					break;
			}

			AxisesImage.Source = new BitmapImage(FileManager.GetAssetUri(path));
		}



		// MARK: Actions
		private void AxisComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var comboBox = sender as ComboBox;
			descriptorIndex = comboBox.SelectedIndex;

			this.UpdateDescriptorUI();
			this.UpdateTriggerUI();
		}

		private void CalibrationButton_Click(object sender, RoutedEventArgs e)
		{
			var message = "Started acceleration detection";
			MainWindow.Current.ShowMessage(message, ToastType.Information);

			// Captured at click time so the result goes to this axis even if the selection changes
			// during detection.
			var linkIndex = descriptorIndex;
			var descriptor = descriptors[linkIndex];
			var detector = new AxisAccelerationDetector(board) { ExpectedDirection = descriptor.RealAxis };

			detector.PropertyChanged += (obj, propertyArgs) => {
				switch (propertyArgs.PropertyName)
				{
					case nameof(detector.Status):
						switch (detector.Status)
						{
							case AxisAccelerationDetectorStatus.Progress:
								break;

							// On success the detected vector's length becomes MinValue of the
							// current trigger on both links; a length of 0.8 shows as 800 in the
							// panel.
							case AxisAccelerationDetectorStatus.Ended:
								if (detector.DetectedAcceleration != null)
								{
									var value = (Vector3f) detector.DetectedAcceleration;

									var links = setup.TriggerLinks.ToArray();
									var trigger = this.TriggerPanel.AccelerationTrigger();
									trigger.MinValue = value.Length;

									for (var i = 0; i < 2; i++)
									{
										var link = links[linkIndex * 2 + i];
										link.SetKeyTrigger(trigger, triggerIndex);
										links[linkIndex * 2 + i] = link;
									}

									setup.TriggerLinks = links;
									this.TriggerPanel.SetAccelerationTrigger(trigger);

									var toastMessage = "Successfully detected device acceleration";
									MainWindow.Current.ShowMessage(toastMessage, ToastType.Confirmation);
								}
								else
								{
									var toastMessage = "Unable to detect device acceleration";
									MainWindow.Current.ShowMessage(toastMessage, ToastType.Error);
								}
								break;
						}
						break;
				}
			};

			// Started after the handler is attached, so no Status change is missed.
			detector.Start();
		}

		private void BoardPeripheral_BoardStream(object sender, BoardStreamEventArgs e)
		{
			// The board raises Stream for every stream type, so other types are ignored here.
			if (e.StreamType != BoardStreamType.Acceleration) return;

			// Stream events may arrive off the UI thread; Invoke runs the update on the dispatcher
			// and blocks until it finishes.
			this.Dispatcher.Invoke(() => {
				var args = e as BoardFloatVectorEventArgs;
				this.UpdateAxisLiveValueUI(args.Value);
			});
		}

		private void Board_DataRequested(BoardItem sender)
		{
			this.board.AccelerationSetup = this.setup;
		}

		private void TriggerPanel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only changes to the Trigger property are written into the setup.
			if (e.PropertyName == nameof(TriggerControl.Trigger))
			{
				this.UpdateTriggerModel();
			}
		}
	}
}
