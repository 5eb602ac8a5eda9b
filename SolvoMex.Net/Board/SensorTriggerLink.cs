using System;
using System.Linq;
using SolvoMex.Base;

namespace SolvoMex.Net.Board
{
    /// <summary>
    /// Io-Tracker sensor links to triggers.
    /// </summary>
    public struct SensorTriggerLink : IEquatable<SensorTriggerLink>
    {
        /// <summary>
        /// Initial settings for all Io-Trackers.
        /// </summary>
        public static SensorTriggerLink Initial = new SensorTriggerLink()
        {
            Info = SensorDescriptor.Predefined(SensorConfiguration.Keyboard),
            PrimaryTrigger = KeyTrigger.Empty,
            SecondaryTrigger = KeyTrigger.Empty
        };

        /// <summary>
        /// Io-Tracker Sensor available from the FiberChannel.
        /// </summary>
        public SensorDescriptor Info;
        /// <summary>
        /// This sensor's first key-trigger link.
        /// </summary>
        public KeyTrigger PrimaryTrigger;
        /// <summary>
        /// This sensor's second key-trigger link.
        /// </summary>
        public KeyTrigger SecondaryTrigger;

        /// <summary>
        /// Return primary or secondary key-trigger link.
        /// </summary>
        /// <param name="index">Key-trigger link index.</param>
        /// <returns>Key-trigger link.</returns>
        /// <exception cref="IndexOutOfRangeException">Invalid index.</exception>
        public KeyTrigger GetKeyTrigger(int index)
        {
            // Only indexes 0 and 1 are valid; any other value, including negative numbers, throws.
            switch (index)
            {
                case 0: return PrimaryTrigger;
                case 1: return SecondaryTrigger;
                default: throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Set the primary or secondary key-trigger link.
        /// </summary>
        /// <param name="keyTrigger">Key-trigger link.</param>
        /// <param name="index">Key-trigger link index.</param>
        /// <exception cref="IndexOutOfRangeException">Invalid index.</exception>
        public void SetKeyTrigger(KeyTrigger keyTrigger, int index)
        {
            // This struct is a value type, so setting a trigger on a copy, such as one read from a
            // list or property, does not change the stored link.
            switch (index)
            {
                case 0:
                    PrimaryTrigger = keyTrigger;
                    break;
                case 1:
                    SecondaryTrigger = keyTrigger;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
        
        /// <inheritdoc />
        public bool Equals(SensorTriggerLink rhs)
        {
            // Equality relies on the == operators of SensorDescriptor and KeyTrigger, and compares
            // all three fields.
            return
                this.Info == rhs.Info &&
                this.PrimaryTrigger == rhs.PrimaryTrigger &&
                this.SecondaryTrigger == rhs.SecondaryTrigger;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is SensorTriggerLink rhs && this.Equals(rhs);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // XOR makes the hash independent of order, so swapping the primary and secondary
            // triggers gives the same hash even though Equals tells them apart.
            return
                this.Info.GetHashCode() ^
                this.PrimaryTrigger.GetHashCode() ^
                this.SecondaryTrigger.GetHashCode();
        }

        /// <inheritdoc />
        public static bool operator ==(SensorTriggerLink lhs, SensorTriggerLink rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <inheritdoc />
        public static bool operator !=(SensorTriggerLink lhs, SensorTriggerLink rhs)
        {
            return !(lhs == rhs);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            KeyTrigger[] triggers = { this.PrimaryTrigger, this.SecondaryTrigger };
            // Only enabled triggers are listed; if none are enabled, the join gives an empty
            // string and the shorter format below is used.
            string triggerString = string.Join(",", triggers.Where(x => x.IsEnabled));

            if (triggerString.Length >= 1)
            {
                return string.Format("(Info = {0}, Triggers = {1})", Info, triggerString);
            }

            return string.Format("(Info = {0})", Info);
        }

    }

}
