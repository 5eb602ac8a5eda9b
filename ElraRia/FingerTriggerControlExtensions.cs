/*
 * Converts triggers between the panel's percent scale and KeyTrigger's fractional range, mirroring
 * the range for inverted sensors. Ends at 0% or 100% become open-ended limits, and repeat delays
 * are converted between milliseconds and seconds.
 */
using System;
using System.Linq;
using SolvoMex.Base;
using ElraRia.Pages;

namespace ElraRia
{
    public static class FingerTriggerControlExtensions
    {
        /// <summary>
        /// Starts from the generic setup, then fixes the range at 0 to 100 with no divider and the
        /// limit enabled.
        /// </summary>
        public static void ConfigureForFingerTrigger(this ElraRia.Pages.TriggerControl triggerControl)
        {
            triggerControl.ConfigureForGenericTrigger();

            triggerControl.ValueDetailText = "Range is measured in percents, from 0 to 100%";
            triggerControl.ValueRangeStart = 0;
            triggerControl.ValueRangeStop = 100;
            triggerControl.ValueRangeDividerHidden = true;
            triggerControl.IsLimitEnabled = true;
        }

        /// <summary>
        /// Worked example: panel 20 to 70 on an inverted sensor gives 1-0.70=0.30 to 1-0.20=0.80. A
        /// non-inverted 0 to 100 gives 0 and 1, which become InfMinValue and InfMaxValue. A repeat
        /// delay of 250 becomes 0.25. Keys are cloned, so later edits to the panel's array do not
        /// change the trigger.
        /// </summary>
        public static KeyTrigger FingerTrigger(this ElraRia.Pages.TriggerControl triggerControl, bool isValueInverted)
        {
            var trigger = triggerControl.Trigger;

            float minValue;
            float maxValue;

            if (isValueInverted)
            {
                minValue = 1.0f - (trigger.MaxValue / 100.0f);
                maxValue = 1.0f - (trigger.MinValue / 100.0f);
            }
            else
            {
                minValue = trigger.MinValue / 100.0f;
                maxValue = trigger.MaxValue / 100.0f;
            }

            // A zero or negative lower end means no lower bound, and an upper end at or above 1
            // means no upper bound.
            if (minValue < float.Epsilon)
            {
                minValue = KeyTrigger.InfMinValue;
            }

            if (maxValue >= 1.0f)
            {
                maxValue = KeyTrigger.InfMaxValue;
            }

            return new KeyTrigger()
            {
                Limit = trigger.Limit,
                RepeatDelay = trigger.RepeatDelay / 1000.0,
                IsEnabled = trigger.IsEnabled,
                Keys = trigger.Keys.Clone() as short[],
                Target = trigger.Target,
                MinValue = minValue,
                MaxValue = maxValue
            };
        }

        /// <summary>
        /// Clamping to 0..1 shows any end outside that range as 0% or 100%. The casts truncate, so
        /// a fraction of 0.285 shows as 28 rather than 29. The delay is converted from seconds back
        /// to milliseconds.
        /// </summary>
        public static void SetFingerTrigger(
            this ElraRia.Pages.TriggerControl triggerControl, KeyTrigger fingerTrigger, bool isValueInverted)
        {
            var minValue = Math.Max(fingerTrigger.MinValue, 0);
            var maxValue = Math.Min(fingerTrigger.MaxValue, 1.0f);

            long outputMinValue;
            long outputMaxValue;

            if (isValueInverted)
            {
                outputMinValue = (long)((1.0f - maxValue) * 100);
                outputMaxValue = (long)((1.0f - minValue) * 100);
            }
            else
            {
                outputMinValue = (long)(minValue * 100);
                outputMaxValue = (long)(maxValue * 100);
            }

            triggerControl.Trigger = new Pages.Trigger()
            {
                Limit = fingerTrigger.Limit,
                RepeatDelay = fingerTrigger.RepeatDelay * 1000.0,
                IsEnabled = fingerTrigger.IsEnabled,
                MinValue = outputMinValue,
                MaxValue = outputMaxValue,
                Keys = fingerTrigger.Keys.Clone() as short[],
                Target = fingerTrigger.Target
            };
        }
    }
}
