/*
 * Lists four possible targets: mouse, keyboard, joystick and control.
 */
namespace SolvoMex.Base
{
   public enum KeyTarget
   {
      Mouse,
      Keyboard,
      Joystick,
      Control
   }
}
