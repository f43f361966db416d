/*
 * Wraps a List so subclasses can observe or reject changes. Each public mutator calls its virtual
 * hook first and changes the list only after the hook returns, so a hook that throws leaves the
 * list unchanged. Here the hooks do nothing, and readers get only Count, a read-only indexer and
 * enumeration.
 */
using System.Collections;
using System.Collections.Generic;

namespace DRANOVAN.XNA.Collections
{
    /// <summary>
    /// A list that tells derived classes about each change before it is made.
    /// </summary>
    public class NotifyList<T> : IEnumerable<T>
    {
        #region Fields

        /// <summary>
        /// Private, so every change goes through the hooks.
        /// </summary>
        private readonly List<T> _items = new List<T>();

        #endregion

        #region Properties

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
        }

        #endregion

        #region Methods

        public void Add(T value)
        {
            // Goes through Insert, so OnValidate and OnInsert also cover appends.
            Insert(_items.Count, value);
        }

        public void Insert(int index, T value)
        {
            // Validation runs before OnInsert, so a rejected value never reaches it. The index is
            // checked only by the inner list, after both hooks have run.
            OnValidate(value);
            OnInsert(index, value);
            _items.Insert(index, value);
        }

        public void RemoveAt(int index)
        {
            // The item is read first, so the hook gets the value being removed; a bad index throws
            // here, before the hook.
            OnRemove(index, _items[index]);
            _items.RemoveAt(index);
        }

        public void Clear()
        {
            // OnClear runs while the items are still present.
            OnClear();
            _items.Clear();
        }

        /// <summary>
        /// The inner list's enumerator: changing the list during enumeration throws on the next
        /// MoveNext.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Notifications

        protected virtual void OnClear()
        {
        }

        protected virtual void OnValidate(T value)
        {
        }

        protected virtual void OnInsert(int index, T value)
        {
        }

        protected virtual void OnRemove(int index, T value)
        {
        }

        protected virtual void OnSet(int index, T oldValue, T newValue)
        {
        }

        #endregion
    }
}
