/*
 * Configures the shared TriggerControl for acceleration triggers and converts its values between
 * the displayed mG and model units, which are 1000 times smaller. AccelerationTrigger divides by
 * 1000 when reading and SetAccelerationTrigger multiplies when writing, so 0.5 in the model shows
 * as 500.
 */
using SolvoMex.Base;

using ElraRia.Pages;

namespace ElraRia
{
	public static class AccelerationTriggerControlExtensions
	{
		public static void ConfigureForAccelerationTrigger(this TriggerControl triggerControl)
		{
			triggerControl.ConfigureForGenericTrigger();
			triggerControl.ValueDetailText = "Range is measured in mG/s, from 0 to 5000";
			triggerControl.ValueRangeStart = 0;
			triggerControl.ValueRangeStop = 5000;
			triggerControl.ValueRangeDividerHidden = true;
			triggerControl.ValueRangeMode = RangeMode.Left;
			// Limit editing is off, so AccelerationTrigger fixes Limit at 1.
			triggerControl.IsLimitEnabled = false;
		}

		public static KeyTrigger AccelerationTrigger(this TriggerControl triggerControl)
		{
			var trigger = triggerControl.GenericTrigger();
			trigger.MinValue /= 1000;
			trigger.MaxValue /= 1000;
			trigger.Limit = 1;

			return trigger;
		}

		public static void SetAccelerationTrigger(this TriggerControl triggerControl, KeyTrigger accelerationTrigger)
		{
			// The incoming trigger is scaled before being handed to the panel.
			accelerationTrigger.MinValue *= 1000;
			accelerationTrigger.MaxValue *= 1000;
			triggerControl.SetGenericTrigger(accelerationTrigger);
		}
	}
}
