using System;
using System.Collections.Generic;

namespace Splatform
{
    /// <summary>
    /// A queue whose items can also be accessed by their logical index. This is implemented
    /// as a ring buffer. <br/>
    /// To override the default capacity of 32 elements, use the <see cref="QueueIndexable(uint)"/> ctor.
    /// Subtracting elements will not shrink the capacity, but adding more items than what is currently reserved
    /// will double it. <br/>
    /// Similarly, if the capacity is big and the application knows it's not anymore going to add elements as often, you
    /// can trim the queue down to its elements via Trim.
    /// </summary>
    public class QueueIndexable<T>
    {
        public QueueIndexable()
        {
            // Starts with 32 slots.
            m_ringBuffer = new T[c_defaultCapacity];
            m_startPos = 0;
            m_count = 0;
        }

        public QueueIndexable(uint capacity)
        {
            // A capacity of 0 is allowed. The first Enqueue then grows the buffer to 1 through the
            // Math.Max in Expand.
            m_ringBuffer = new T[capacity];
            m_startPos = 0;
            m_count = 0;
        }

        /// <summary>
        /// The items are copied in enumeration order from index 0. The capacity is at least 32.
        /// </summary>
        public QueueIndexable(ICollection<T> collection)
        {
            c_defaultCapacity = 32;
            c_growthFactor = 2f;
            m_ringBuffer = new T[Math.Max(c_defaultCapacity, collection.Count)];
            m_startPos = 0;
            m_count = 0;

            foreach (T item in collection)
            {
                m_ringBuffer[m_count] = item;
                ++m_count;
            }
        }

        /// <summary>
        /// If the capacity was already reached, we also reallocate.
        /// Element type must be default copyable for that to work.
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(T item)
        {
            if (m_ringBuffer.Length <= m_count)
            {
                Expand();
            }

            // The slot after the last item is found by wrapping, so freed slots at the front get
            // reused.
            m_ringBuffer[ToRingBufferIndex(m_count)] = item;
            m_count++;
        }

        /// <summary>
        /// Returns the least-recently-added element and sets the value at that index to default.
        /// </summary>
        /// <returns></returns>
        public T Dequeue()
        {
            T item = m_ringBuffer[m_startPos];
            m_ringBuffer[m_startPos] = default(T);
            m_startPos = Wrap(m_startPos + 1);
            --m_count;
            return item;
        }

        /// <summary>
        /// Returns the least-recently-added element.
        /// </summary>
        /// <returns></returns>
        public T Peek()
        {
            // No check for an empty queue either. This returns whatever sits in the start slot.
            return m_ringBuffer[ToRingBufferIndex(0)];
        }

        /// <summary>
        /// Sets all items in this collection to their default value, and sets the pointer at the beginning of the queue
        /// and the number of items to be 0. The capacity is unchanged.
        /// </summary>
        public void Clear()
        {
            for (uint i = 0; i < m_count; i++)
            {
                m_ringBuffer[ToRingBufferIndex(i)] = default(T);
            }

            m_startPos = 0;
            m_count = 0;
        }

        /// <summary>
        /// Ensures that this collection can hold the requested number of elements without resizing.
        /// </summary>
        /// <param name="capacity">The number of elements that shall be reserved.</param>
        /// <param name="exact">(not default) If true, resize to exactly the requested capacity.</param>
        public void Reserve(uint capacity, bool exact = false)
        {
            // An empty buffer has no size to grow from, so it takes the requested capacity.
            if (exact || m_ringBuffer.Length == 0)
            {
                Reallocate(capacity);
            }
            else
            {
                if (m_ringBuffer.Length >= capacity)
                {
                    return;
                }

                // This finds the smallest power of the growth factor that covers the request. With
                // 32 slots and a request for 100: log2(100/32) is about 1.64, which rounds up to
                // 2, giving 32×4 = 128 slots.
                double index = Math.Ceiling
                    (Math.Log((double) capacity / (double) m_ringBuffer.Length) /
                     Math.Log(c_growthFactor));
                uint c = (uint) Math.Ceiling(Math.Pow(c_growthFactor, index) * m_ringBuffer.Length);
                Reallocate(c);
            }
        }

        /// <summary>
        /// Shrinks the capacity down to the number of stored elements.
        /// </summary>
        public void Trim()
        {
            Reallocate(m_count);
        }

        /// <summary>
        /// Accessing a data structure with a logical index, as a ring buffer.
        ///
        /// Most commonly used to retrieve the oldest or most recent element in the queue (index = 0 or Count-1).
        /// </summary>
        /// <param name="index">The logical index. Using the subscript operator, bounds-checking is employed.</param>
        /// <exception cref="IndexOutOfRangeException">If the index is out of bounds.</exception>
        public T this[int index]
        {
            get
            {
                ThrowExceptionIfIndexOutOfRange(index);

                // The logical index 0 is the oldest item, and Count-1 is the newest.
                return m_ringBuffer[ToRingBufferIndex((uint) index)];
            }
            set
            {
                ThrowExceptionIfIndexOutOfRange(index);

                m_ringBuffer[ToRingBufferIndex((uint) index)] = value;
            }
        }

        private float c_growthFactor = 2.0f;

        private T[] m_ringBuffer;
        private uint m_startPos;
        private uint m_count;

        private uint c_defaultCapacity = 32;

        public int Count => (int) m_count;
        public int Capacity => m_ringBuffer.Length;

        private uint ToRingBufferIndex(uint index)
        {
            return Wrap(m_startPos + index);
        }

        private uint Wrap(uint index)
        {
            // The modulus keeps the start and insert positions inside the buffer. It divides by
            // zero if the buffer length is 0.
            return index % (uint) m_ringBuffer.Length;
        }

        private void ThrowExceptionIfIndexOutOfRange(int index)
        {
            // Checks against Count, not capacity, so unused slots cannot be read.
            if ((index < 0) || (index >= m_count))
            {
                throw new IndexOutOfRangeException($"Index was {index} and count was {m_count}");
            }
        }

        // Prefer exponential growth to linear growth, as it lessen the impact of excessive memory reallocations when many calls requiring more reserved space get made, as well as prevents too much wasted space.
        private void Expand()
        {
            Reallocate(Math.Max(1u, (uint) Math.Ceiling(m_ringBuffer.Length * c_growthFactor)));
        }

        /// <summary>
        /// The items are unrolled into their logical order starting at index 0, which is why the
        /// start position resets to 0.
        /// </summary>
        private void Reallocate(uint capacity)
        {
            if (capacity < m_count)
            {
                throw new ArgumentOutOfRangeException(
                    $"Can't reallocate the queue to the specified capacity ({capacity}) because it is lower than the number of elements in the queue ({m_count}).");
            }

            T[] allocation = new T[capacity];
            for (uint i = 0; i < m_count; ++i)
            {
                allocation[i] = m_ringBuffer[ToRingBufferIndex(i)];
            }

            m_ringBuffer = allocation;
            m_startPos = 0;
        }
    }
}
