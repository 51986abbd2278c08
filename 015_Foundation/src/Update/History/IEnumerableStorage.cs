/*
 * Loads and saves a whole sequence of items as one unit.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Foundation.Update.History
{
    public interface IEnumerableStorage<T>
    {
        [ItemNotNull]
        IEnumerable<T> Load();
        
        void Save(IEnumerable<T> items);
    }
}
