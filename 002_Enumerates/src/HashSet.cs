/*
 * A set stored as the keys of a Dictionary whose bool values are never read; Add ignores
 * duplicates and Remove ignores missing items.
 */
using System.Collections.Generic;
namespace TALBETRA
{
    public class HashSet<E>
    {
        Dictionary<E, bool> items = new Dictionary<E, bool>();
        public HashSet()
        {
        }
        public void Add(E item)
        {
            if (!items.ContainsKey(item))
            {
                items.Add(item, true);
            }
        }
        public void Remove(E item)
        {
            items.Remove(item);
        }
        public bool Contains(E item)
        {
            return items.ContainsKey(item);
        }
        public void Clear()
        {
            items.Clear();
        }
        public IEnumerable<E> Items
        {
            // The dictionary's key collection, not a copy, so it reflects later changes to the
            // set.
            get { return items.Keys; }
        }
    }
}
