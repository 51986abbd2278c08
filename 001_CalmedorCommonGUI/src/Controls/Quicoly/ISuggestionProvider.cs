/*
 * Declares a source that returns an untyped sequence of suggestions for a single string argument.
 */
using System.Collections;
using System.Collections.Generic;

namespace Calmedor.Common.GUI.Controls.Quicoly
{
    public interface ISuggestionProvider
    {
        IEnumerable GetSuggestions(string p0);
    }
}
