/*
 * Declares the native signature pad entry points that the program calls through P/Invoke, all
 * using the cdecl convention and ANSI strings. Pad settings and time stamps are passed as raw
 * IntPtr values, so the callers marshal them.
 */
using System;
using System.Runtime.InteropServices;

namespace ObleZa.Hardware
{

    /// <summary>
    /// The signature pad driver's native library (sopadd2c); see DriverOptions for its keys.
    /// </summary>
    public static class SopadDLL
    {
        /// <summary>
        /// Under mono this name is also probed with a lib prefix and a .so suffix, so
        /// libsopadd2c.so is the file that loads on Linux.
        /// </summary>
        private const string Lib = "sopadd2c.dll";

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int SOPAD_initialize();

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void SOPAD_SetDriverLong(int key, int value);

        /// <summary>
        /// Each bool, in the arguments and in the result, is marshaled by default as a four-byte
        /// Win32 BOOL.
        /// </summary>
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool SOPAD_checkConnectedPad(string licence, bool search, bool showDialog, bool saveToRegistry, IntPtr padSettings);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool SOPAD_startCapture(string licence, bool flag1, bool flag2, bool flag3, bool flag4, IntPtr padSettings);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool SOPAD_stopCapture(IntPtr padId, IntPtr timeStamp);

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr SOPAD_ReadHighResBitmap(int typeOfPic, ref int byteCount);
    }
}
