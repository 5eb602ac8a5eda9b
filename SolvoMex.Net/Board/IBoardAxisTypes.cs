/*
 * Defines the Io-Mouse setup value, a mode plus a list of axis motion links. The default has
 * absolute mode and six links: the first two are enabled at factor 1 on virtual axes 0 and 1, and
 * the rest are disabled at factor 0. The copy constructor takes a new array of the links, and
 * equality and hashing combine the mode with the links.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SolvoMex.Net.Board
{

    /// <summary>
    /// Mouse spatial limits.
    /// </summary>
    public static class MouseLimits
    {
        /// <summary>
        /// Maximum number of axis-motion links supported by the Io-Mouse.
        /// </summary>
        public static int MaximumAxisMotionLinks = 6;
    }

    /// <summary>
    /// Initial mouse settings.
    /// </summary>
    public class MouseSetup : IMouseSetup, IEquatable<IMouseSetup>
    {

        /// <inheritdoc />
        public MouseMode Mode { get; set; }

        /// <inheritdoc />
        public IReadOnlyList<SolvoMex.Base.BoardMotionLink> AxisMotionLinks { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MouseSetup()
        {
            Mode = MouseMode.Absolute;
            // Six entries, the same count as MouseLimits.MaximumAxisMotionLinks.
            AxisMotionLinks = new SolvoMex.Base.BoardMotionLink[]
            {
                new SolvoMex.Base.BoardMotionLink() { IsEnabled = true, VirtualAxis = 0, Factor = 1.0f },
                new SolvoMex.Base.BoardMotionLink() { IsEnabled = true, VirtualAxis = 1, Factor = 1.0f },
                new SolvoMex.Base.BoardMotionLink() { IsEnabled = false, VirtualAxis = 2, Factor = 0.0f },
                new SolvoMex.Base.BoardMotionLink() { IsEnabled = false, VirtualAxis = 3, Factor = 0.0f },
                new SolvoMex.Base.BoardMotionLink() { IsEnabled = false, VirtualAxis = 4, Factor = 0.0f },
                new SolvoMex.Base.BoardMotionLink() { IsEnabled = false, VirtualAxis = 5, Factor = 0.0f }
            };
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="other">Any Io-Mouse setup.</param>
        public MouseSetup(IMouseSetup other)
        {
            Mode = other.Mode;
            // ToArray puts the links into a new array, so replacing the source's list later does
            // not change this one; a null other throws NullReferenceException on the line above.
            AxisMotionLinks = other.AxisMotionLinks.ToArray();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Produces text such as "Mode = Absolute, 0 = ..., 1 = ...", with each link shown by
            // its position and its own ToString.
            string links = "";

            links += "Mode = " + Mode;

            int i = 0;
            foreach (SolvoMex.Base.BoardMotionLink fiberMotionLink in this.AxisMotionLinks)
            {
                links += String.Format(", {0} = {1}", i, fiberMotionLink);
                i++;
            }

            return links;
        }

        /// <inheritdoc />
        public bool Equals(IMouseSetup rhs)
        {
            // SequenceEqual uses each link's default equality, so count and order must both match;
            // a null rhs gives false.
            return rhs != null &&
                this.Mode == rhs.Mode &&
                this.AxisMotionLinks.SequenceEqual(rhs.AxisMotionLinks);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // XOR of the link hashes ignores order, so reordered links share a hash even though
            // Equals tells them apart.
            int hashLinks = this.AxisMotionLinks.Select(x => x.GetHashCode()).Aggregate(0, (accumulator, x) => accumulator ^ x.GetHashCode());
            return this.Mode.GetHashCode() ^ hashLinks;
        }
    }
}
