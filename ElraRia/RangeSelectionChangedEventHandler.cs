/*
 * Declares the handler signature taking a sender and RangeSelectionChangedEventArgs.
 */
namespace ElraRia
{
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);
}
