namespace System.Collections.Generic
{
    /// <summary>
    /// Keeps the last <c>capacity</c> values enqueued; a value enqueued into a full buffer drops the
    /// oldest one.
    /// </summary>
    public class CircularBuffer<T>
    {
        private readonly T[] buffer;
        private int start;
        private int count;

        public CircularBuffer(int capacity)
        {
            if (capacity <= 0)
                throw new ArgumentOutOfRangeException(nameof(capacity));
            buffer = new T[capacity];
        }

        public void Enqueue(T value)
        {
            lock (buffer)
            {
                if (count < buffer.Length)
                {
                    buffer[(start + count) % buffer.Length] = value;
                    count++;
                }
                else
                {
                    buffer[start] = value;
                    start = (start + 1) % buffer.Length;
                }
            }
        }

        /// <summary>
        /// The values from the oldest to the newest.
        /// </summary>
        public T[] ToArray()
        {
            lock (buffer)
            {
                var values = new T[count];
                for (int i = 0; i < count; i++)
                    values[i] = buffer[(start + i) % buffer.Length];
                return values;
            }
        }
    }
}
