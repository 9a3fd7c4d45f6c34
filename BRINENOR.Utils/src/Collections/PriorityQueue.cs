using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using BRINENOR.Utils.Classes;
using System.Windows;
using System.Collections;

namespace BRINENOR.Utils.Collections
{
    /// <summary>
    /// Provides a simple implementation for a <see cref="PriorityQueue{T}"/> using the Heap datastructure.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    /// <remarks>
    /// This implementation does not perform well in many cases and is not considered for production.
    /// </remarks>
    public sealed class PriorityQueue<T>
    {
        #region Fields
        /// <summary>
        /// Binary min-heap stored flat in the list. The children of index i are at 2i+1 and 2i+2,
        /// and its parent is at (i-1)/2. Index 0 always holds the smallest item according to
        /// _comparer.
        /// </summary>
        private readonly List<T> _innerList;
        private readonly IComparer<T> _comparer; 
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the item count.
        /// </summary>
        public int Count
        {
            get
            {
                return _innerList.Count;
            }
        } 
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PriorityQueue class. 
        /// </summary>
        public PriorityQueue()
        {
            _comparer = Comparer<T>.Default;
            _innerList = new List<T>();
        }

        /// <summary>
        /// Initializes a new instance of the PriorityQueue class. 
        /// The comparer is used to reorder the heap.
        /// </summary>
        /// <param name="comparer">The comparer used to reorder the heap.</param>
        public PriorityQueue(IComparer<T> comparer)
        {
            Contract.Requires<ArgumentNullException>(comparer != null, "Comparer cannot be null.");

            _comparer = comparer;
            _innerList = new List<T>();
        }

        /// <summary>
        /// Initializes a new instance of the PriorityQueue class. 
        /// The comparer is used to reorder the heap. The capacity specifies the initial size of the heap.
        /// </summary>
        /// <param name="comparer">The comparer used to reorder the heap.</param>
        /// <param name="capacity">The initial heap size.</param>
        public PriorityQueue(IComparer<T> comparer, int capacity)
        {
            Contract.Requires<ArgumentNullException>(comparer != null, "Comparer cannot be null.");

            _comparer = comparer;
            // A negative capacity makes the List constructor throw ArgumentOutOfRangeException.
            _innerList = new List<T>(capacity);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Empties out the heap to start a new one.
        /// </summary>
        public void Clear()
        {
            _innerList.Clear();
        }

        #endregion

        #region Helper Methods
        private void SwitchElements(int i, int j)
        {
            T valI = _innerList[i];
            T valJ = _innerList[j];
            _innerList[i] = valJ;
            _innerList[j] = valI;
        }

        private int Compare(int i, int j)
        {
            return _comparer.Compare(_innerList[i], _innerList[j]);
        } 
        #endregion

        #region Enqueue
        /// <summary>
        /// Inserts a new item into the priority queue.
        /// </summary>
        /// <param name="item">The item to insert.</param>
        public void Enqueue(T item)
        {

            int loopIndex = _innerList.Count;
            _innerList.Add(item);

            do
            {
                if (loopIndex == 0)
                    break;

                // Integer division maps both children to one parent: indices 5 and 6 both give 2.
                int parentLoopIndex = (loopIndex - 1) / 2;

                // The item stops rising as soon as it is not smaller than its parent. Equal items
                // therefore never pass each other upward, but dequeue order among equal priorities
                // is not insertion order.
                if (Compare(loopIndex, parentLoopIndex) >= 0)
                {
                    break;
                }

                SwitchElements(loopIndex, parentLoopIndex);
                loopIndex = parentLoopIndex;

            } while (true);
        } 
        #endregion

        #region Dequeue
        /// <summary>
        /// Removes the next item from the priority queue.
        /// <exception cref="InvalidOperationException">The queue is empty.</exception>
        /// </summary>
        /// <returns></returns>
        public T Dequeue()
        {
            if (_innerList.Count == 0)
                throw new InvalidOperationException("The queue is empty.");

            int lastIndex = _innerList.Count - 1;
            T outValue = _innerList[0];

            int loopIndex = 0;
            int childIndex = 0;
            int rightChildIndex = 0;
            int lastLoopIndex = 0;

            // Move the last item to the root, then drop the last slot. With a single item, both
            // refer to index 0, so the list ends up empty and the loop below finds no children.
            _innerList[0] = _innerList[lastIndex];
            _innerList.RemoveAt(lastIndex);

            do
            {
                lastLoopIndex = loopIndex;

                childIndex = 2 * loopIndex + 1;
                rightChildIndex = 2 * loopIndex + 2;

                if (_innerList.Count > childIndex)
                {
                    // The right child is compared against the current winner rather than the
                    // original node, so the smallest of the three ends up in loopIndex.
                    if (Compare(loopIndex, childIndex) > 0)
                        loopIndex = childIndex;
                }

                if (_innerList.Count > rightChildIndex)
                {
                    if (Compare(loopIndex, rightChildIndex) > 0)
                        loopIndex = rightChildIndex;
                }

                // Neither child is smaller, so the heap order holds again.
                if (loopIndex == lastLoopIndex)
                    break;

                // Swap the sifting item down one level and continue from the child's position.
                SwitchElements(loopIndex, lastLoopIndex);

            } while (true);

            return outValue;
        } 
        #endregion
    }
}
