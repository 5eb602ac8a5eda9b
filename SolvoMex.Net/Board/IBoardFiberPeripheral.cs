/*
 * Contract between the program and a board, plus the setup and key types that travel with it.
 * IBoardCentral discovers boards and lists them. Each IBoardFiberPeripheral exposes properties
 * holding the values last read or written, reports each change through PropertyChanged, and
 * delivers streamed data separately through StreamReceived. Every setup interface is equatable, so
 * a caller can compare a wanted setup with the one read back. KeyboardHidKey gives keys their HID
 * usage numbers.
 */
using SolvoMex.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace SolvoMex.Net.Board
{
    /// <summary>
    /// A board as the program uses it: each ...ReadAsync fills its property and each ...WriteAsync
    /// writes it, both raising PropertyChanged with the property's name.
    /// </summary>
    public interface IBoardFiberPeripheral : INotifyPropertyChanged
    {
        string Id { get; }
        string Name { get; }
        /// <summary>
        /// The stub starts Unavailable, moves to Connected on StartAsync and to Disconnected on
        /// StopAsync.
        /// </summary>
        BoardStatus Status { get; }

        /// <summary>
        /// Raised for streamed data while the board is connected.
        /// </summary>
        event BoardStreamEventHandler StreamReceived;

        /// <summary>
        /// In the stub, StartAsync also starts the sample timer, so StreamReceived fires only
        /// between StartAsync and StopAsync.
        /// </summary>
        Task StartAsync();
        Task StopAsync();

        string FirmwareVersion { get; }
        string SerialNumber { get; }
        int BatteryLevel { get; }
        float Temperature { get; }
        bool EmulationState { get; }
        bool MagnetometerState { get; }
        Vector3f LinearAcceleration { get; }
        Quaternionf TaredQuaternion { get; }
        /// <summary>
        /// The 64-byte block that BoardUserInfoCoder encodes and decodes.
        /// </summary>
        byte[] UserInfo { get; }
        /// <summary>
        /// A stream is sent only while its count here is above zero, as the stub checks on each
        /// tick.
        /// </summary>
        StreamTimeslots StreamTimeslots { get; }
        EmulationModes EmulationModes { get; }
        IMouseSetup MouseSetup { get; }
        IJoystickSetup JoystickSetup { get; }
        IFingerSetup FingerSetup { get; }
        IInputAxisSetup InputAxisSetup { get; }
        IAccelerationSetup AccelerationSetup { get; }
        IBarometerSetup BarometerSetup { get; }

        Task FirmwareVersionReadAsync();
        Task SerialNumberReadAsync();
        Task BatteryLevelReadAsync();
        Task TemperatureReadAsync();
        Task EmulationStateReadAsync();
        Task MagnetometerStateReadAsync();
        Task LinearAccelerationReadAsync();
        Task TaredQuaternionReadAsync();
        Task UserInfoReadAsync();
        Task StreamTimeslotsReadAsync();
        Task EmulationModesReadAsync();
        Task MouseSetupReadAsync();
        Task JoystickSetupReadAsync();
        Task FingerSetupReadAsync();
        Task InputAxisSetupReadAsync();
        Task AccelerationSetupReadAsync();
        Task BarometerSetupReadAsync();

        Task StreamTimeslotsWriteAsync(StreamTimeslots value);
        Task EmulationModesWriteAsync(EmulationModes value);
        Task EmulationStateWriteAsync(bool value);
        Task MagnetometerStateWriteAsync(bool value);
        /// <summary>
        /// The stub throws BoardHardwareException for a block that isn't BoardUserInfoCoder.Size
        /// bytes long.
        /// </summary>
        Task UserInfoWriteAsync(byte[] value);
        Task MouseSetupWriteAsync(IMouseSetup value);
        Task JoystickSetupWriteAsync(IJoystickSetup value);
        Task FingerSetupWriteAsync(IFingerSetup value);
        Task InputAxisSetupWriteAsync(IInputAxisSetup value);
        Task AccelerationSetupWriteAsync(IAccelerationSetup value);
        Task BarometerSetupWriteAsync(IBarometerSetup value);

        /// <summary>
        /// Commands carry no value and set no property; the stub only logs them.
        /// </summary>
        Task TareAsync();
        Task ResetFilterAsync();
        Task CalibrateGyroAsync();
        Task CalibrateBaroAsync();
        Task CommitBoardAsync();
    }

    /// <summary>
    /// Finds boards.
    /// </summary>
    public interface IBoardCentral
    {
        /// <summary>
        /// The boards found by the last DiscoverPeripherals.
        /// </summary>
        IReadOnlyList<IBoardFiberPeripheral> Peripherals { get; }

        Task DiscoverPeripherals();
    }

    /// <summary>
    /// Byte-backed, with one member, Absolute, whose value is 0.
    /// </summary>
    public enum MouseMode : byte
    {
        Absolute
    }

    /// <summary>
    /// Equatable like the other setups, so a setup read back can be compared with the one written.
    /// </summary>
    public interface IMouseSetup : IEquatable<IMouseSetup>
    {
        MouseMode Mode { get; }
        IReadOnlyList<BoardMotionLink> AxisMotionLinks { get; }
    }

    public interface IJoystickSetup : IEquatable<IJoystickSetup>
    {
        IReadOnlyList<BoardMotionLink> AxisMotionLinks { get; }
    }

    public interface IFingerSetup : IEquatable<IFingerSetup>
    {
        IReadOnlyList<SensorTriggerLink> Sensors { get; }
    }

    public interface IInputAxisSetup : IEquatable<IInputAxisSetup>
    {
        IReadOnlyList<InputAxisLink> TriggerLinks { get; }
    }

    public interface IAccelerationSetup : IEquatable<IAccelerationSetup>
    {
        IReadOnlyList<BoostAxisLink> TriggerLinks { get; }
    }

    public interface IBarometerSetup : IEquatable<IBarometerSetup>
    {
        IReadOnlyList<KeyTrigger> Triggers { get; }
    }

    /// <summary>
    /// Keyboard keys by their USB HID usage id. The second spelling of a key is an alias of the
    /// first.
    /// </summary>
    public enum KeyboardHidKey : short
    {
        /// <summary>
        /// None is 0, and each later name without a value is one more than the name before it.
        /// </summary>
        None = 0,
        /// <summary>
        /// A is 4 and Z is 29.
        /// </summary>
        A = 4, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        D1 = 30, D2, D3, D4, D5, D6, D7, D8, D9, D0,
        /// <summary>
        /// Enter is 40 through Backslash at 49; 50 has no name, and Semicolon restarts at 51,
        /// running through CapsLock at 57.
        /// </summary>
        Enter = 40, Escape, Back, Tab, Space, Minus, Plus, LeftBrace, RightBrace, Backslash,
        Semicolon = 51, Quotes, Tilde, Comma, Dot, Question, CapsLock,
        /// <summary>
        /// F1 is 58 through F12 at 69.
        /// </summary>
        F1 = 58, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        /// <summary>
        /// PrintScreen is 70 through Up at 82.
        /// </summary>
        PrintScreen = 70, ScrollLock, Pause, Insert, Home, PageUp, Delete, End, PageDown, Right, Left, Down, Up,
        /// <summary>
        /// The modifiers run from LeftCtrl at 224 through RightMeta at 231.
        /// </summary>
        LeftCtrl = 224, LeftShift, LeftAlt, LeftMeta, RightCtrl, RightShift, RightAlt, RightMeta,

        /// <summary>
        /// Each alias shares its first spelling's value, so parsing either name gives the same key,
        /// and ToString of a shared value may return either name.
        /// </summary>
        Return = Enter,
        Backspace = Back,
        Equal = Plus,
        LeftSquareBracket = LeftBrace,
        RightSquareBracket = RightBrace,
        NonUs = Backslash,
        Quote = Quotes,
        Period = Dot,
        ForwardSlash = Question,
        RightArrow = Right,
        LeftArrow = Left,
        DownArrow = Down,
        UpArrow = Up,
        LeftControl = LeftCtrl,
        LeftGui = LeftMeta,
        RightControl = RightCtrl,
        RightGui = RightMeta
    }
}
