/*
 * Runs the WPF page for setting up one board's input axis. Extension methods give a TriggerControl
 * a -90 to 90 degree range. The page then keeps the trigger in step both ways between that control
 * and an InputAxisSetupModel, and draws the model's live value on a bar. When the page appears it
 * requests the board's motion stream and loops a video. When it disappears it releases the stream,
 * commits the model and stops the video. A warning panel shows if either stream step throws.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ElraRia.VM;
using SolvoMex.Base;
using SolvoMex.Net.Board;
using ElraRia.Pages;

namespace ElraRia
{
	public static class InputAxisTriggerControlExtensions
	{
		/// <summary>
		/// The generic setup runs first so the degree range and limit settings below replace its
		/// values; the constructor calls this before pushing the model's trigger into the panel.
		/// </summary>
		public static void ConfigureForInputAxisTrigger(this TriggerControl triggerControl)
		{
			triggerControl.ConfigureForGenericTrigger();

			triggerControl.ValueDetailText = $"Range is measured in degrees, from -90 to 90";
			triggerControl.ValueRangeStart = -90;
			triggerControl.ValueRangeStop = 90;
			triggerControl.ValueRangeDividerHidden = false;
			triggerControl.IsLimitEnabled = true;
		}

		/// <summary>
		/// Input axis triggers are plain KeyTriggers, so reading and writing go through the generic
		/// trigger accessors.
		/// </summary>
		public static KeyTrigger InputAxisTrigger(this TriggerControl triggerControl)
		{
			return triggerControl.GenericTrigger();
		}

		public static void SetInputAxisTrigger(this TriggerControl triggerControl, KeyTrigger inputAxisTrigger)
		{
			triggerControl.SetGenericTrigger(inputAxisTrigger);
		}
	}


	public partial class InputAxisSetupView : Page, IDisplayedContent
	{
		/// <summary>
		/// Success hides the warning panel; StreamFailure shows the reconnect message.
		/// </summary>
		private enum Warning
		{
			Success,
			StreamFailure
		}

		private readonly BoardItem board;
		private readonly InputAxisSetup setup;
		private readonly InputAxisSetupModel model;

		public object MenuItem => null;
		public string NavigationTitle => board.Title;
		public string NavigationDetail => "Input Axis Setup";

		public InputAxisSetupModel Model => model;

		public InputAxisSetupView(BoardItem board)
		{
			this.board = board;
			model = new InputAxisSetupModel(board);
			setup = model.Setup;

			// The named controls used below only exist after InitializeComponent.
			InitializeComponent();

			UpdateAxisLiveValueUI();

			TriggerPanel.ConfigureForInputAxisTrigger();
			UpdateTriggerUI();
			// Subscribed after the first sync into the panel, so any Trigger change raised by that
			// sync is not written back into the model.
			TriggerPanel.PropertyChanged += TriggerPanel_PropertyChanged;

			UpdateWarningUI(Warning.Success);

			// Rewinding to zero and playing again on MediaEnded makes the video loop.
			VideoControl.MediaEnded += delegate 
			{
				VideoControl.Position = TimeSpan.FromSeconds(0);
				VideoControl.Play();
			};

			model.PropertyChanged += Model_PropertyChanged;
		}

		/// <summary>
		/// As async void, its exceptions cannot reach the caller, so a failed request only shows
		/// the warning; the video plays either way.
		/// </summary>
		public async void ContentAppeared()
		{
			try
			{
				await board.RequestStreamAsync(BoardStreamType.Motion);
				UpdateWarningUI(Warning.Success);
			}
			catch
			{
				UpdateWarningUI(Warning.StreamFailure);
			}

			VideoControl.Play();
		}

		public async void ContentDisappeared()
		{
			try
			{
				await board.ReleaseStreamAsync(BoardStreamType.Motion);
				// Commit runs only after a successful release; if the release throws, the model is
				// not committed.
				model.Commit();
				UpdateWarningUI(Warning.Success);
			}
			catch
			{
				UpdateWarningUI(Warning.StreamFailure);
			}

			VideoControl.Stop();
		}

		private void UpdateWarningUI(Warning warning)
		{
			switch (warning)
			{
				case Warning.Success:
					WarningPanel.Visibility = Visibility.Collapsed;
					break;

				case Warning.StreamFailure:
					WarningTextBlock.Text = "Engine was not able to start listening stream. Please try to reconnect your board.";
					WarningPanel.Visibility = Visibility.Visible;
					break;
			}
		}

		private void UpdateTriggerUI()
		{
			TriggerPanel.SetInputAxisTrigger(model.KeyTrigger);
		}

		private void UpdateTriggerModel()
		{
			model.KeyTrigger = TriggerPanel.InputAxisTrigger();
		}

		/// <summary>
		/// The bar selects the span between zero and the value, e.g. 35 selects 0 to 35 and -20
		/// selects -20 to 0.
		/// </summary>
		private void UpdateAxisLiveValueUI()
		{
			var value = model.LiveValue;
			if (value >= 0)
			{
				LiveValueBar.RangeStartSelected = 0;
				LiveValueBar.RangeStopSelected = (long)value;
			}
			else
			{
				LiveValueBar.RangeStartSelected = (long)value;
				LiveValueBar.RangeStopSelected = 0;
			}
		}

		/// <summary>
		/// Only KeyTrigger and LiveValue changes update the UI; other properties are ignored.
		/// </summary>
		private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(InputAxisSetupModel.KeyTrigger))
			{
				UpdateTriggerUI();

			}
			else if (e.PropertyName == nameof(InputAxisSetupModel.LiveValue))
			{
				UpdateAxisLiveValueUI();
			}
		}

		/// <summary>
		/// Only Trigger changes are copied into the model.
		/// </summary>
		private void TriggerPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(TriggerControl.Trigger))
			{
				UpdateTriggerModel();
			}
		}


	}
}
