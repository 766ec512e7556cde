namespace SimpleSignerCommon.Helpers
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public class IntPtrWrapper
    {
        private IntPtr ptr;

        public static IntPtrWrapper CreatePtr(int bytes)
        {
            // Unmanaged memory from AllocHGlobal, not zeroed.
            return new IntPtrWrapper(Marshal.AllocHGlobal(bytes));
        }

        public static IntPtrWrapper CreateUTF8StringPtr(string s)
        {
            // The string bytes are followed by a terminating zero byte.
            byte[] data = Encoding.UTF8.GetBytes(s);

            var ret = CreatePtr(data.Length + 1);

            Marshal.Copy(data, 0, ret.getPtr(), data.Length);
            Marshal.WriteByte(ret.getPtr(), data.Length, 0);


            return ret;
        }

        public bool AutoFree { get; set; }

        public IntPtr getPtr()
        {
            return ptr;
        }

        public IntPtrWrapper(IntPtr ptr, bool autofree = false)
        {
            this.ptr = ptr;
            AutoFree = autofree;
        }

        /// <summary>
        /// The finalizer logs and frees the pointer; at shutdown it leaves both, since the console
        /// may already be finalized and the memory goes with the process.
        /// </summary>
        ~IntPtrWrapper()
        {
            if (AutoFree && !Environment.HasShutdownStarted)
            {
                Console.WriteLine("Freeing: " + ptr + " at address: " + ptr.ToInt64());
                Marshal.FreeHGlobal(ptr);
            }
        }
    }
}
