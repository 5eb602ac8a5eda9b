using System.Linq;
using SolvoMex.Base;
using ElraRia.Pages;

namespace ElraRia
{
	/// <summary>
	/// The trigger panel's generic form: its long range and millisecond delay are the key
	/// trigger's float range and second delay, with the values not scaled.
	/// </summary>
	public static class GenericTriggerControlExtensions
	{
		public static void ConfigureForGenericTrigger(this TriggerControl triggerControl)
		{
			triggerControl.ValueDetailText = "";
			triggerControl.ValueRangeStart = 0;
			triggerControl.ValueRangeStop = 100;
			triggerControl.ValueRangeDividerHidden = false;
			triggerControl.ValueRangeMode = RangeMode.Both;
			triggerControl.IsLimitEnabled = true;
		}

		public static KeyTrigger GenericTrigger(this TriggerControl triggerControl)
		{
			return ToKeyTrigger(triggerControl.Trigger);
		}

		public static void SetGenericTrigger(this TriggerControl triggerControl, KeyTrigger trigger)
		{
			triggerControl.Trigger = ToTrigger(trigger);
		}

		internal static KeyTrigger ToKeyTrigger(Trigger trigger)
		{
			return new KeyTrigger()
			{
				IsEnabled = trigger.IsEnabled,
				Target = trigger.Target,
				Limit = trigger.Limit,
				MinValue = trigger.MinValue,
				MaxValue = trigger.MaxValue,
				RepeatDelay = trigger.RepeatDelay / 1000.0,
				Keys = trigger.Keys?.ToArray() ?? new short[KeyTrigger.KeysCount]
			};
		}

		internal static Trigger ToTrigger(KeyTrigger trigger)
		{
			return new Trigger()
			{
				IsEnabled = trigger.IsEnabled,
				Target = trigger.Target,
				Limit = trigger.Limit,
				MinValue = (long)trigger.MinValue,
				MaxValue = (long)trigger.MaxValue,
				RepeatDelay = trigger.RepeatDelay * 1000.0,
				Keys = trigger.Keys.ToArray()
			};
		}
	}
}
