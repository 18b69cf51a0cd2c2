/*
 * Wraps a VB6-style Collection6 so that code inside the assembly can fill and empty it through the
 * internal Add and Remove methods, while outside callers can only read Count and fetch items by
 * 1-based Item or 0-based Item0.
 */
using CodeArchitects.VB6Library;

namespace TalvaRo
{

    // === STANDARD VBAUTOCOLLECTION START ===
    [VB6Object("TalvaRo.ReadOnlyObjectCollection")]
    public class ReadOnlyObjectCollection
    {
        private global::CodeArchitects.VB6Library.Collection6 mcol = new Collection6();

        // Internal methods
        internal void Add(object NewItem)
        {
            this.Add(NewItem, "");
        }

        internal void Add(object NewItem, string Key)
        {
            // An empty key, for which Len returns 0, adds the item without a key, so the
            // one-argument Add always adds unkeyed.
            if (VB6Helpers.Len(Key) != 0)
            {
                // add it to the collection with key
                this.mcol.Add(NewItem, Key);
            }
            else
            {
                // add it to the collection without key
                this.mcol.Add(NewItem: NewItem);
            }
        }

        public int Count
        {
            get
            {
                return this.mcol.Count;
            }
        }

        /// <summary>
        /// 1-based, matching Item0, which adds one before calling this.
        /// </summary>
        public object Item(int Index1)
        {
            dynamic Item = this.mcol[Index: Index1];
            return Item;
        }

        public object Item0(int Index0)
        {
            return this.Item(Index0 + 1);
        }

        /// <summary>
        /// The argument is passed unchanged to Collection6.Remove.
        /// </summary>
        internal void Remove(object Index)
        {
            this.mcol.Remove(Index: Index);
        }
    } // === STANDARD VBAUTOCOLLECTION END ===
}
