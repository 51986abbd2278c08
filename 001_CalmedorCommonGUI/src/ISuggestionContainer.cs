/*
 * Declares an object that exposes its suggestions as a typed sequence of SuggestionItem.
 */
using System.Collections;
using System.Collections.Generic;

namespace Calmedor.Common.GUI
{
    public interface ISuggestionContainer
    {
        IEnumerable<SuggestionItem> GetItems();
    }
}
