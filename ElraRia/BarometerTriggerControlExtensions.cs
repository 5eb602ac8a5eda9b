/*
 * Configures the shared TriggerControl for barometer triggers over -200 to 200 cm and converts
 * between panel centimetres and model values 100 times smaller. For example, 150 in the panel
 * reads as 1.5 and writes back as 150.
 */
using SolvoMex.Base;

using ElraRia.Pages;

namespace ElraRia
{
	public static class BarometerTriggerControlExtensions
	{
		public static void ConfigureForBarometerTrigger(this TriggerControl triggerControl)
		{
			triggerControl.ConfigureForGenericTrigger();
			triggerControl.ValueDetailText = "Range is measured in cm, from -200 to 200";
			triggerControl.ValueRangeStart = -200;
			triggerControl.ValueRangeStop = 200;
		}

		public static KeyTrigger BarometerTrigger(this TriggerControl triggerControl)
		{
			var trigger = triggerControl.GenericTrigger();
			trigger.MinValue /= 100;
			trigger.MaxValue /= 100;

			return trigger;
		}

		public static void SetBarometerTrigger(this TriggerControl triggerControl, KeyTrigger trigger)
		{
			trigger.MinValue *= 100;
			trigger.MaxValue *= 100;
			triggerControl.SetGenericTrigger(trigger);
		}
	}
}
