using System;
using SolvoMex.Base;

namespace ElraRia
{
    /// <summary>
    /// An acceleration axis the user can pick.
    /// </summary>
    public class AccelerationDescriptor
    {
        public string Title { get; set; }
        public Vector3f RealAxis { get; set; }
        public Uri MediaUri { get; set; }

        /// <summary>
        /// The acceleration along the axis, in g.
        /// </summary>
        public float ProjectValue(Vector3f acceleration)
        {
            return Vector3f.Dot(acceleration, RealAxis);
        }
    }

    /// <summary>
    /// A tilt axis that drives an input axis link.
    /// </summary>
    public class InputAxisDescriptor
    {
        public string Title { get; set; }
        public Vector3f RealAxis { get; set; }
        public Uri MediaUri { get; set; }
    }

    /// <summary>
    /// A rotation axis that drives a motion link.
    /// </summary>
    public class MotionLinkDescriptor
    {
        public string Title { get; set; }
        public AxisMode Mode { get; set; }
        public Vector3f RealAxis { get; set; }
        public Uri MediaUri { get; set; }

        /// <summary>
        /// The rotation about the axis, in radians: the twist angle of the orientation around it,
        /// which changes by small steps between nearby samples.
        /// </summary>
        public float ProjectValue(Quaternionf quaternion)
        {
            return RotationAbout(RealAxis, quaternion);
        }

        internal static float RotationAbout(Vector3f axis, Quaternionf quaternion)
        {
            var projection = Vector3f.Dot(new Vector3f(quaternion.X, quaternion.Y, quaternion.Z), axis.Normalized());
            return 2f * (float)Math.Atan2(projection, quaternion.W);
        }
    }

    /// <summary>
    /// A timed pass over a board's values that ends with a detected value.
    /// </summary>
    public interface IValueTracker
    {
        void Start();
        double Progress { get; }
        ValueTrackerStatus Status { get; }
        object DetectedValue { get; }
    }

    public enum ValueTrackerStatus
    {
        Progress,
        Ended
    }

    /// <summary>
    /// Subscription listens to the quaternion stream; Reading polls the board once per tick.
    /// </summary>
    public enum QuaternionTrackerMethod
    {
        Subscription,
        Reading
    }

    public enum SensorValueDetectorStatus
    {
        Detection,
        Detected,
        Iddle
    }

    /// <summary>
    /// The setup pages a board's home page opens.
    /// </summary>
    public enum BoardItemCommand
    {
        SetupMouse,
        SetupJoystick,
        SetupFinger,
        SetupAxis,
        SetupAcceleration,
        SetupBarometer
    }

    public class BoardItemCommandEventArgs : EventArgs
    {
        public BoardItemCommand Command { get; }

        public BoardItemCommandEventArgs(BoardItemCommand command)
        {
            Command = command;
        }
    }

    public class RangeSelectionChangedEventArgs : EventArgs
    {
        public long RangeStartSelected { get; }
        public long RangeStopSelected { get; }

        public RangeSelectionChangedEventArgs(long rangeStartSelected, long rangeStopSelected)
        {
            RangeStartSelected = rangeStartSelected;
            RangeStopSelected = rangeStopSelected;
        }
    }
}
