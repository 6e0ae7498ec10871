using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace Common.Collections
{
    /// <summary>
    /// An ObservableCollection that may be changed from any thread: each change runs on the
    /// synchronization context of the thread that created it (the UI thread's dispatcher), so
    /// bound views see CollectionChanged there. Without a context the change runs directly.
    /// </summary>
    public class SafeObservable<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        protected override void InsertItem(int index, T item)
        {
            Run(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Run(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            Run(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            Run(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            Run(() => base.ClearItems());
        }

        /// <summary>
        /// Send waits for the change, so the caller sees the collection already changed.
        /// </summary>
        private void Run(Action change)
        {
            if (_context == null) change();
            else _context.Send(_ => change(), null);
        }
    }
}
