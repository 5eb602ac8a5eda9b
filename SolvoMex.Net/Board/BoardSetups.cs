using System;
using System.Collections.Generic;
using System.Linq;
using SolvoMex.Base;

namespace SolvoMex.Net.Board
{
    #region Board Input Axis Settings

    /// <summary>
    /// The board input axis link type.
    /// </summary>
    public struct InputAxisLink : IEquatable<InputAxisLink>
    {
        #region Public Interface

        /// <summary>
        /// The maximum number of key triggers a board input axis link may have.
        /// </summary>
        public static int MaximumTriggersCount = 2;

        /// <summary>
        /// A flag indicating whether a link is enabled or not.
        /// </summary>
        public bool IsEnabled;

        /// <summary>
        /// The mode in which the link should work.
        /// </summary>
        public AxisMode Mode;

        /// <summary>
        /// The mapped physical axis.
        /// </summary>
        public Vector3f RealAxis;

        /// <summary>
        /// The first trigger the link has.
        /// </summary>
        public KeyTrigger PrimaryTrigger;

        /// <summary>
        /// The second trigger the link has.
        /// </summary>
        public KeyTrigger SecondaryTrigger;

        /// <summary>
        /// Retrieves the key trigger of the link with the given index.
        /// </summary>
        /// <param name="index">The index of the key trigger.</param>
        /// <returns>The key trigger of the link with the given index.</returns>
        public KeyTrigger GetKeyTrigger(int index)
        {
            // Only indexes 0 and 1 are valid, matching MaximumTriggersCount of 2. Any other index
            // throws.
            switch (index)
            {
            case 0:
                return PrimaryTrigger;
            case 1:
                return SecondaryTrigger;
            default:
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Assigns the supplied key trigger of the link with the given index.
        /// </summary>
        /// <param name="keyTrigger">The desired key trigger.</param>
        /// <param name="index">The index of the key trigger.</param>
        public void SetKeyTrigger(KeyTrigger keyTrigger, int index)
        {
            // This is a struct. Calling this on a copy, such as a list element read into a local,
            // changes only that copy, and the stored value stays as it was.
            switch (index)
            {
            case 0:
                PrimaryTrigger = keyTrigger;
                return;
            case 1:
                SecondaryTrigger = keyTrigger;
                return;
            default:
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>Retrieves the string representation of the current object state.</summary>
        /// <returns>The string representation of the current object state.</returns>
        public override string ToString()
        {
            return String.Format("(IsEnabled = {0}, Mode = {1}, RealAxis = {2}, Trigger0 = {3}, Trigger1 = {4})",
                IsEnabled, Mode, RealAxis, PrimaryTrigger, SecondaryTrigger);
        }

        #endregion

        #region IBoardMotionLink impl.

        /// <summary>The information stored in the board input axis link.</summary>
        public BoardInputAxisInfo Info
        {
            get
            {
                // Info carries only the enabled flag, the mode and the axis. The triggers are not
                // part of it, and setting Info leaves them unchanged.
                return new BoardInputAxisInfo
                {
                    IsEnabled = IsEnabled,
                    Mode = Mode,
                    RealAxis = RealAxis,
                };
            }
            set
            {
                IsEnabled = value.IsEnabled;
                Mode = value.Mode;
                RealAxis = value.RealAxis;
            }
        }

        #endregion

        /// <summary>
        /// Equality compares the enabled flag, the mode, the axis and both triggers, and GetHashCode
        /// combines exactly those same fields.
        /// </summary>
        public bool Equals(InputAxisLink other)
        {
            return IsEnabled == other.IsEnabled &&
                   Mode == other.Mode &&
                   RealAxis == other.RealAxis &&
                   PrimaryTrigger == other.PrimaryTrigger &&
                   SecondaryTrigger == other.SecondaryTrigger;
        }

        public override bool Equals(object obj)
        {
            return obj is InputAxisLink && Equals((InputAxisLink) obj);
        }

        public override int GetHashCode()
        {
            return Convert.ToInt32(IsEnabled) ^
                   Mode.GetHashCode() ^
                   RealAxis.GetHashCode() ^
                   PrimaryTrigger.GetHashCode() ^
                   SecondaryTrigger.GetHashCode();
        }
    }

    /// <summary>
    /// The board input axis setup. These are like The board motion setup, but a bit
    /// different and simpler.
    /// </summary>
    public class InputAxisSetup : IInputAxisSetup, IEquatable<IInputAxisSetup>
    {
        #region Public Interface

        /// <summary>Initializes a new instance of the <see cref="InputAxisSetup"/> type.</summary>
        public InputAxisSetup()
        {
            // This starts with six default-valued links. Every field is false, zero or default
            // until assigned.
            TriggerLinks = new InputAxisLink[BoardDescriptor.InputAxisLinksCount];
        }

        /// <summary>Initializes a new instance of the <see cref="InputAxisSetup"/> type.</summary>
        public InputAxisSetup(IInputAxisSetup other)
        {
            // ToArray takes a snapshot, so later changes to the source list do not show here.
            // Because the links are structs, each one is copied by value.
            TriggerLinks = other.TriggerLinks.ToArray();
        }

        #endregion

        #region RuntimeInfo impl.

        /// <summary>The board input axis link instances.</summary>
        public IReadOnlyList<InputAxisLink> TriggerLinks { get; set; }

        #endregion

        public bool Equals(IInputAxisSetup rhs)
        {
            // The comparison is order-sensitive and element by element. A null rhs gives false,
            // but a null TriggerLinks on either side throws.
            return rhs != null && TriggerLinks.SequenceEqual(rhs.TriggerLinks);
        }

        public override int GetHashCode()
        {
            // XOR ignores order, and equal elements cancel in pairs. For example, two identical
            // links hash to 0, the same as an empty list. It is still consistent with Equals,
            // because equal sequences always give equal hashes.
            return TriggerLinks.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }

        /// <summary>The string representation of the current object state.</summary>
        public override string ToString()
        {
            return string.Join(", ", TriggerLinks);
        }
    }

    #endregion

    #region Board Acceleration Settings

    /// <summary>Board acceleration settings.</summary>
    public class AccelerationSetup : IAccelerationSetup, IEquatable<IAccelerationSetup>
    {
        #region Instance Management and Data Members

        /// <summary>Initializes a new instance of the <see cref="AccelerationSetup"/> type.</summary>
        public AccelerationSetup()
        {
            // This starts with six default-valued boost links, matching
            // AccelerationLimits.TriggerLinksCount.
            TriggerLinks = new BoostAxisLink[AccelerationLimits.TriggerLinksCount];
        }

        /// <summary>Initializes a new instance of the <see cref="AccelerationSetup"/> type.</summary>
        /// <param name="other">The similar parameters to copy the data from.</param>
        public AccelerationSetup(IAccelerationSetup other)
        {
            // The same snapshot rule applies: the list is copied and the struct elements are
            // copied by value.
            TriggerLinks = other.TriggerLinks.ToArray();
        }

        #endregion

        #region IAccelerationSetup impl.

        public IReadOnlyList<BoostAxisLink> TriggerLinks { get; set; }

        #endregion

        public bool Equals(IAccelerationSetup rhs)
        {
            // The comparison is order-sensitive. A null rhs gives false.
            return rhs != null && TriggerLinks.SequenceEqual(rhs.TriggerLinks);
        }

        public override int GetHashCode()
        {
            return TriggerLinks.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }

        public override string ToString()
        {
            return string.Join(", ", TriggerLinks);
        }
    }

    /// <summary>
    /// Boards booster link type.
    /// </summary>
    public struct BoostAxisLink : IEquatable<BoostAxisLink>
    {
        #region Public Interface

        /// <summary>
        /// The maximum number of key triggers a boost axis link may have.
        /// </summary>
        public static int MaximumTriggersCount = 2;

        /// <summary>
        /// A flag indicating whether a link is enabled or not.
        /// </summary>
        public bool IsEnabled;

        /// <summary>
        /// The mapped physical axis.
        /// </summary>
        public Vector3f RealAxis;

        /// <summary>
        /// The first trigger the link has.
        /// </summary>
        public KeyTrigger PrimaryTrigger;

        /// <summary>
        /// The second trigger the link has.
        /// </summary>
        public KeyTrigger SecondaryTrigger;

        /// <summary>
        /// Retrieves the key trigger of the link with the given index.
        /// </summary>
        /// <param name="index">The index of the key trigger.</param>
        /// <returns>The key trigger of the link with the given index.</returns>
        public KeyTrigger GetKeyTrigger(int index)
        {
            // Only indexes 0 and 1 are valid. Any other index throws.
            switch (index)
            {
            case 0:
                return PrimaryTrigger;
            case 1:
                return SecondaryTrigger;
            default:
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Assigns the supplied key trigger of the link with the given index.
        /// </summary>
        /// <param name="keyTrigger">The desired key trigger.</param>
        /// <param name="index">The index of the key trigger.</param>
        public void SetKeyTrigger(KeyTrigger keyTrigger, int index)
        {
            // This mutates the struct in place, so it has no effect on a copy taken out of a list.
            switch (index)
            {
            case 0:
                PrimaryTrigger = keyTrigger;
                return;
            case 1:
                SecondaryTrigger = keyTrigger;
                return;
            default:
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// The string representation of the current object state.
        /// </summary>
        public override string ToString()
        {
            return String.Format("(IsEnabled = {0}, RealAxis = {1}, Trigger0 = {2}, Trigger1 = {3})",
                IsEnabled, RealAxis, PrimaryTrigger, SecondaryTrigger);
        }

        #endregion

        #region IBoardMotionLink impl.

        /// <summary>The information stored in the board input axis link.</summary>
        public BoardBoostAxisInfo Info
        {
            get
            {
                // Only the flag and the axis travel through Info. The triggers are neither read
                // nor written by it.
                return new BoardBoostAxisInfo
                {
                    IsEnabled = IsEnabled,
                    RealAxis = RealAxis,
                };
            }
            set
            {
                IsEnabled = value.IsEnabled;
                RealAxis = value.RealAxis;
            }
        }

        #endregion

        /// <summary>
        /// GetHashCode combines the same four fields that are compared here, which keeps equal
        /// values hashing alike.
        /// </summary>
        public bool Equals(BoostAxisLink other)
        {
            return IsEnabled == other.IsEnabled &&
                   RealAxis == other.RealAxis &&
                   PrimaryTrigger == other.PrimaryTrigger &&
                   SecondaryTrigger == other.SecondaryTrigger;
        }

        public override bool Equals(object obj)
        {
            return obj is BoostAxisLink && Equals((BoostAxisLink) obj);
        }

        public override int GetHashCode()
        {
            return Convert.ToInt32(IsEnabled) ^
                   RealAxis.GetHashCode() ^
                   PrimaryTrigger.GetHashCode() ^
                   SecondaryTrigger.GetHashCode();
        }
    }

    #endregion

    /// <summary>
    /// The board acceleration restrictions.
    /// </summary>
    public static class AccelerationLimits
    {
        /// <summary>The number of trigger links in a board action.</summary>
        public static int TriggerLinksCount = 6;
    }

    #region Board Finger Settings

    /// <summary>The board finger setup.</summary>
    public class FingerSetup : IFingerSetup, IEquatable<IFingerSetup>
    {
        #region Instance Management and Data Members

        /// <summary>Initializes a new instance of the <see cref="FingerSetup"/> type.</summary>
        public FingerSetup()
        {
            // This fills every sensor slot with SensorTriggerLink.Initial, so the list length
            // equals BoardDescriptor.SensorsCount and is not left at default values.
            Sensors = Enumerable.Repeat(SensorTriggerLink.Initial, BoardDescriptor.SensorsCount).ToArray();
        }

        /// <summary>Initializes a new instance of the <see cref="FingerSetup"/> type.</summary>
        /// <param name="other">The similar parameters to copy the data from.</param>
        public FingerSetup(IFingerSetup other)
        {
            // This is a snapshot copy, so later edits to the source list are not seen here.
            Sensors = other.Sensors.ToArray();
        }

        #endregion

        #region IFingerSetup impl.

        /// <summary>The sensors for the finger.</summary>
        public IReadOnlyList<SensorTriggerLink> Sensors { get; set; }

        #endregion

        public bool Equals(IFingerSetup rhs)
        {
            return rhs != null && Sensors.SequenceEqual(rhs.Sensors);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // XOR ignores order, and duplicate entries cancel in pairs.
            return Sensors.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }

        public override string ToString()
        {
            return string.Join(", ", Sensors);
        }
    }

    #endregion

    #region Board Joystick Settings

    /// <summary>Board joystick settings.</summary>
    public class JoystickSetup : IJoystickSetup, IEquatable<IJoystickSetup>
    {
        #region Public Data Members

        /// <summary>Initializes a new instance of the <see cref="JoystickSetup"/> type.</summary>
        public JoystickSetup()
        {
            // This starts with ten default links, matching JoystickLimits.MaximumAxisMotionLinks.
            AxisMotionLinks = new BoardMotionLink[JoystickLimits.MaximumAxisMotionLinks];
        }

        /// <summary>Initializes a new instance of the <see cref="JoystickSetup"/> type.</summary>
        /// <param name="other">The similar parameters to copy the data from.</param>
        public JoystickSetup(IJoystickSetup other)
        {
            AxisMotionLinks = other.AxisMotionLinks.ToArray();
        }

        /// <summary>The array of the joystick axis motion links.</summary>
        public IReadOnlyList<BoardMotionLink> AxisMotionLinks { get; set; }

        #endregion

        /// <summary>
        /// Each entry is prefixed with its position. The output always ends with ", ", for example
        /// "0 = a, 1 = b, ", and an empty list gives "".
        /// </summary>
        public override string ToString()
        {
            var result = "";
            int index = 0;
            foreach (var link in AxisMotionLinks)
            {
                result += String.Format("{0} = {1}, ", index, link);
                ++index;
            }
            return result;
        }

        public bool Equals(IJoystickSetup rhs)
        {
            // The comparison is order-sensitive because each position is a specific joystick axis.
            // A null rhs gives false.
            return rhs != null && AxisMotionLinks.SequenceEqual(rhs.AxisMotionLinks);
        }

        public override int GetHashCode()
        {
            return AxisMotionLinks.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }
    }

    /// <summary>Board joystick restrictions.</summary>
    public static class JoystickLimits
    {
        #region Board setup and configuration

        /// <summary>The maximum allowed number of axis motion links.</summary>
        public static int MaximumAxisMotionLinks = 10;

        #endregion
    }

    #endregion

    #region Board Barometer Settings

    /// <summary>The control for the board barometer settings.</summary>
    public class BarometerSetup : IBarometerSetup, IEquatable<IBarometerSetup>
    {
        public BarometerSetup()
        {
            // This starts with six default-valued triggers.
            Triggers = new KeyTrigger[BoardDescriptor.BarometerTriggersCount];
        }

        public BarometerSetup(IBarometerSetup other)
        {
            // The source list reference is kept rather than copied. If that list is mutable,
            // changes to it show through both setups.
            Triggers = other.Triggers;
        }

        public IReadOnlyList<KeyTrigger> Triggers { get; set; }

        public bool Equals(IBarometerSetup rhs)
        {
            // The comparison is order-sensitive and per trigger. A null rhs gives false.
            return rhs != null && Triggers.SequenceEqual(rhs.Triggers);
        }

        public override int GetHashCode()
        {
            // XOR ignores order, and identical triggers cancel each other.
            return Triggers.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
        }

        public override string ToString()
        {
            return string.Join(", ", Triggers);
        }
    }

    #endregion
}
