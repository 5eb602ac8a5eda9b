using System.Runtime.CompilerServices;

namespace ElraRia
{
    /// <summary>
    /// Content shown as a page in the navigation bar. Appeared and disappeared calls follow
    /// attachment to and removal from the visual tree, so setup in one should be undone in the
    /// other.
    /// </summary>
    public interface IDisplayedContent
    {
        /// <summary>
        /// Used as the title in the navigation bar.
        /// </summary>
        string NavigationTitle { get; }

        /// <summary>
        /// Used as the subtitle in the navigation bar.
        /// </summary>
        string NavigationDetail { get; }

        /// <summary>
        /// Used as the content of a context menu item displayed in the navigation bar (if any).
        /// </summary>
        object MenuItem { get; }

        /// <summary>
        /// The ContentAppeared method is called when an instance of this interface is attached
        /// to the visual tree.
        /// </summary>
        void ContentAppeared();

        /// <summary>
        /// The ContentDisappeared method is called when an instance of this interface is removed
        /// from the visual tree.
        /// </summary>
        void ContentDisappeared();
    }
}
