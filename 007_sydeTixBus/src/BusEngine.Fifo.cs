/*
 * Keeps a locked queue of reusable byte arrays. Allocate takes one from the queue or creates a new
 * one when it is empty. Free puts it back.
 */
using System;
using System.Collections.Generic;


namespace sydeTix.Bus
{
    class ByteArrayPool
    {
        private readonly object SyncRoot = new object();

        private int ByteArraySize;
        private Queue<Byte[]> Pool;

        public ByteArrayPool(int bytearray_size, int capacity)
        {
            ByteArraySize = bytearray_size;
            Pool = new Queue<byte[]>(capacity);
        }

        public Byte[] Allocate()
        {
            lock (SyncRoot)
            {
                if (Pool.Count > 0)
                    return Pool.Dequeue();
                else
                    return new byte[EPHelperCommandPipeServerConsts.MaxPipeResponseLength];
            }
        }

        /// <summary>
        /// Arrays whose length differs from ByteArraySize are rejected with InvalidCastException
        /// before the lock is taken, so they never reach the pool.
        /// </summary>
        public void Free(Byte[] b)
        {
            if (b.Length != ByteArraySize)
                throw new System.InvalidCastException(String.Format("The size {0} of byte array returned doesn't match with original size({1}).", b.Length, ByteArraySize));
            lock (SyncRoot)
            {
                Pool.Enqueue(b);
            }
        }
    }

}
