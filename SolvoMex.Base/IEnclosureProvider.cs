/*
 * Describes a named source that exposes a sequence of Enclosure values.
 */
using System;
using System.Collections.Generic;

namespace SolvoMex.Base
{
    public interface IEnclosureProvider
    {
        String Name { get; }

        IEnumerable<Enclosure> Enclosures { get; }
    }
}
