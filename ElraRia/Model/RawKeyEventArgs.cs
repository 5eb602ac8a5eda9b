/*
 * Declares the delegate signature for key handlers that receive a sender and RawKeyEventArgs.
 */
using ElraRia.Model;

namespace ElraRia.Model
{
    public delegate void RawKeyEventHandler(object sender, RawKeyEventArgs args);
}
