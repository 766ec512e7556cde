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
            // No terminating zero byte is written, so the buffer holds only the string bytes.
            byte[] data = Encoding.UTF8.GetBytes(s);

            var ret = CreatePtr(data.Length);

            Marshal.Copy(data, 0, ret.getPtr(), data.Length);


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
        /// The finalizer only logs the pointer.
        /// </summary>
        ~IntPtrWrapper()
        {
            if (AutoFree)
            {
                Console.WriteLine("Freeing: " + ptr + " at address: " + ptr.ToInt64());
            }
        }
    }
}
