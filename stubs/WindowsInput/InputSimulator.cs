// Stand-in for the InputSimulator package, namespace WindowsInput.
using System.Runtime.InteropServices;

namespace WindowsInput
{
    public class InputSimulator
    {
        public MouseSimulator Mouse { get; } = new MouseSimulator();
    }

    public class MouseSimulator
    {
        private const uint InputMouse = 0;
        private const uint MouseEventMove = 0x0001;
        private const uint MouseEventAbsolute = 0x8000;
        private const uint MouseEventVirtualDesk = 0x4000;

        [StructLayout(LayoutKind.Sequential)]
        private struct MouseInput
        {
            public int X;
            public int Y;
            public uint MouseData;
            public uint Flags;
            public uint Time;
            public System.IntPtr ExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Input
        {
            public uint Type;
            public MouseInput Mouse;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint count, Input[] inputs, int size);

        /// <summary>
        /// Moves the pointer to absolute coordinates of the virtual desktop, 0..65535 on each axis.
        /// </summary>
        public MouseSimulator MoveMouseToPositionOnVirtualDesktop(double x, double y)
        {
            var input = new Input
            {
                Type = InputMouse,
                Mouse = new MouseInput
                {
                    X = (int)x,
                    Y = (int)y,
                    Flags = MouseEventMove | MouseEventAbsolute | MouseEventVirtualDesk
                }
            };
            // The InputSimulator package throws when SendInput reports fewer inputs sent than
            // given; this stub ignores that return value.
            SendInput(1, new[] { input }, Marshal.SizeOf<Input>());
            return this;
        }
    }
}
