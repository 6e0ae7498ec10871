/*
 * Wraps a non-generic IList so callers see TargetT values while the wrapped list keeps SourceT
 * values. Every value going in passes through Convert.ChangeType toward SourceT, and every value
 * read out converts back toward TargetT. Count, Clear, RemoveAt and the synchronization and size
 * flags pass straight to the wrapped list, which is held by reference and never copied.
 */
using System;
using System.Linq;
using System.Collections;

namespace Common.Collections
{
    /// <summary>
    /// Presents a list of SourceT items as TargetT items. Stored values are converted to SourceT,
    /// the indexer getter, enumeration and CopyTo convert back, and positions match the
    /// underlying list one to one.
    /// </summary>
    public class DelegatedIList<SourceT, TargetT> : IList
        where SourceT : class, IConvertible, new()
        where TargetT : class, IConvertible, new()
    {
        // reference to delegate to
        private readonly IList _listToDelegateTo;

        public DelegatedIList(IList listToDelegateTo)
        {
            _listToDelegateTo = listToDelegateTo;
        }

        #region ICollection implementation
        public IEnumerator GetEnumerator()
        {
            // Conversion is lazy: each item is converted only when the enumerator reaches it, so
            // changes to the wrapped list made before enumeration are seen. An item that is not a
            // SourceT reaches ChangeType as null because of the as cast.
            return _listToDelegateTo.Cast<object>().Select(item => Convert.ChangeType(item as SourceT, typeof(TargetT))).GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            // Goes through this class's own enumerator, so the target array receives converted
            // TargetT values, buffered in a temporary array first.
            this.Cast<object>().ToArray().CopyTo(array, index);
        }

        public int Count
        {
            get { return _listToDelegateTo.Count; }
        }

        public object SyncRoot
        {
            get { return _listToDelegateTo.SyncRoot; }
        }

        public bool IsSynchronized
        {
            get { return _listToDelegateTo.IsSynchronized; }
        }
        #endregion

        #region IList implementation
        public int Add(object value)
        {
            return _listToDelegateTo.Add(Convert.ChangeType(value as TargetT, typeof(SourceT)));
        }

        public bool Contains(object value)
        {
            // Matching is done on the converted SourceT value, so the result depends on how
            // SourceT compares equal, not on the TargetT passed in.
            return _listToDelegateTo.Contains(Convert.ChangeType(value as TargetT, typeof(SourceT)));
        }

        public void Clear()
        {
            _listToDelegateTo.Clear();
        }

        public int IndexOf(object value)
        {
            return _listToDelegateTo.IndexOf(Convert.ChangeType(value as TargetT, typeof(SourceT)));
        }

        public void Insert(int index, object value)
        {
            _listToDelegateTo.Insert(index, Convert.ChangeType(value as TargetT, typeof(SourceT)));
        }

        public void Remove(object value)
        {
            _listToDelegateTo.Remove(Convert.ChangeType(value as TargetT, typeof(SourceT)));
        }

        public void RemoveAt(int index)
        {
            _listToDelegateTo.RemoveAt(index);
        }

        public object this[int index]
        {
            get { return Convert.ChangeType(_listToDelegateTo[index] as SourceT, typeof(TargetT)); }
            set { _listToDelegateTo[index] = Convert.ChangeType(value as TargetT, typeof(SourceT)); }
        }

        public bool IsReadOnly
        {
            get { return _listToDelegateTo.IsReadOnly; }
        }

        public bool IsFixedSize
        {
            get { return _listToDelegateTo.IsFixedSize; }
        }
        #endregion
    }
}
