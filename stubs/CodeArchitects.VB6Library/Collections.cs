// Stand-in for the VB6 migration tool's runtime library, written from its callers in this project:
// the VB6 Collection (Collection6) and the Scripting.Dictionary (VB6Dictionary).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CodeArchitects.VB6Library
{
    // 1-based; keys are optional, unique and compared ignoring case, as in VB6.
    public class Collection6 : IEnumerable
    {
        private readonly List<(string Key, object Item)> items = new List<(string Key, object Item)>();
        private readonly Dictionary<string, object> byKey = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public int Count => items.Count;

        public void Add(object NewItem, string Key = null, object Before = null, object After = null)
        {
            if (Key != null && byKey.ContainsKey(Key))
                throw new ArgumentException("This key is already associated with an element of this collection");
            items.Add((Key, NewItem));
            if (Key != null) byKey.Add(Key, NewItem);
        }


        // A string is a key; any other value is a position.
        public object this[object Index] =>
            Index is string key
                ? (byKey.TryGetValue(key, out object item) ? item : throw new ArgumentException("Invalid procedure call or argument"))
                : items[PositionOf(Index)].Item;

        public void Remove(object Index)
        {
            int pos = PositionOf(Index);
            if (items[pos].Key != null) byKey.Remove(items[pos].Key);
            items.RemoveAt(pos);
        }

        public bool Contains(string Key) => Key != null && byKey.ContainsKey(Key);

        public List<T> ToList<T>() => items.Select(e => (T)e.Item).ToList();

        // Walks a copy, so the collection may change inside the loop.
        public IEnumerator GetEnumerator() => items.Select(e => e.Item).ToList().GetEnumerator();

        private int PositionOf(object Index)
        {
            if (Index is string key)
            {
                int i = items.FindIndex(e => e.Key != null && byKey.Comparer.Equals(e.Key, key));
                return i >= 0 ? i : throw new ArgumentException("Invalid procedure call or argument");
            }
            int pos = Convert.ToInt32(Index);
            return pos >= 1 && pos <= items.Count ? pos - 1 : throw new IndexOutOfRangeException("Subscript out of range");
        }
    }

    // Keys compare as Scripting.Dictionary's do: numbers by value whatever their type, text case-sensitively.
    public class VB6Dictionary
    {
        private readonly Dictionary<object, object> map = new Dictionary<object, object>(new KeyComparer());

        public int Count => map.Count;

        public void Add(object Key, object Item)
        {
            if (map.ContainsKey(Key)) throw new ArgumentException("This key is already associated with an element of this collection");
            map.Add(Key, Item);
        }

        public bool Exists(object Key) => map.ContainsKey(Key);

        public void Remove(object Key)
        {
            if (!map.Remove(Key)) throw new ArgumentException("Element not found");
        }

        // A missing key reads as Empty and, unlike Scripting.Dictionary, is not added.
        public object this[object Key] => map.TryGetValue(Key, out object item) ? item : null;

        public object[] Keys() => map.Keys.ToArray();

        private sealed class KeyComparer : IEqualityComparer<object>
        {
            private static bool IsNumber(object o) =>
                o is sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal;

            bool IEqualityComparer<object>.Equals(object a, object b) =>
                IsNumber(a) && IsNumber(b) ? Convert.ToDouble(a) == Convert.ToDouble(b) : object.Equals(a, b);

            public int GetHashCode(object o) => IsNumber(o) ? Convert.ToDouble(o).GetHashCode() : o.GetHashCode();
        }
    }
}
