/*
 * Gives a closed set of board states, each a nested sealed subclass with a fixed Description;
 * Disconnected carries a reason and Reading a progress fraction. Only those two implement
 * IEquatable, comparing their payload, so callers tell states apart by type, as BoardItem does
 * with "is".
 */
using System;

namespace ElraRia
{
    public abstract class BoardItemStatus
    {
        public string Description { get; private set; }

        protected BoardItemStatus() { }

        public sealed class Empty : BoardItemStatus
        {
            public Empty() => Description = "Unassigned";
        }

        public sealed class Disconnected : BoardItemStatus, IEquatable<Disconnected>
        {
            public readonly string Reason;

            public Disconnected(string reason)
            {
                Reason = reason;
                Description = "Disconnected";
            }

            public bool Equals(Disconnected other) => Reason == other?.Reason;
        }

        public sealed class Reading : BoardItemStatus, IEquatable<Reading>
        {
            public readonly double Progress;

            public Reading(double progress)
            {
                Progress = progress;
                Description = "Reading";
            }

            public bool Equals(Reading other) => Progress == other?.Progress;
        }

        public sealed class Working : BoardItemStatus
        {
            public Working() => Description = "Working";
        }
    }
}
