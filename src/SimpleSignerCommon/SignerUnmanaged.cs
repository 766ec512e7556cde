/*
 * Drives the signature pad through SopadDLL in a fixed order: Initilize sets driver options,
 * SetConfig supplies the capture time, SetOnDoneCallback registers handlers, and StartCapture
 * finds a pad, starts capture, waits, then calls StopCapture, which runs the handlers. The
 * handlers read the result through GetImage. PadSettings, PadID and TimeStamp are unmanaged
 * buffers shared across these driver calls.
 */
namespace SimpleSignerCommon
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using SimpleSignerCommon.Helpers;
	using SimpleSignerCommon.License;
	using SimpleSignerCommon.SimpleSinger;
	using ObleZa;
	using ObleZa.Hardware;
	using Microsoft.Win32;
    using System.Drawing;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Xml;


    public class SignerUnmanaged : ISigner
    {
        /// <summary>
        /// A 256-byte unmanaged buffer that the pad search writes settings into and that capture
        /// start reads; SearchForPad may replace it with the setting string stored in the registry.
        /// </summary>
        private IntPtrWrapper PadSettings = IntPtrWrapper.CreatePtr(256);
        /// <summary>
        /// Sized from the byte structs so SOPAD_stopCapture can fill a 5-byte pad ID and a 6-byte
        /// GMT time stamp.
        /// </summary>
        private IntPtrWrapper PadID = IntPtrWrapper.CreatePtr(Marshal.SizeOf(typeof (PidType)));
        private IntPtrWrapper TimeStamp = IntPtrWrapper.CreatePtr(Marshal.SizeOf(typeof (GMTStamType)));
        private XmlDocument certificate;
        private IntPtrWrapper CertPointer;
        private Certificate c;
        private List<SignerCallback> Callbacks = new List<SignerCallback>();
        private SignerConfig config;
        /// <summary>
        /// Capture duration in milliseconds; it stays 10000 until SetConfig copies timeOut.
        /// </summary>
        private int timeout = 10000;
        private bool search = true;
        public SignerCallback onFinish;
        private string licenseKey = "YOUR_STEPOVER_LICENSE_KEY";
        public void update(object sender)
        {
        }

        /// <summary>
        /// Copies the driver's high-resolution bitmap bytes into a managed array and decodes them,
        /// returning null when the driver reports zero bytes; the native block is wrapped with
        /// AutoFree, so its finalizer frees it.
        /// </summary>
        public Bitmap GetImage()
        {
            int pch_byte_cnt = 0; // byte count of lpch

            IntPtrWrapper ptr = new IntPtrWrapper(SopadDLL.SOPAD_ReadHighResBitmap(0, ref pch_byte_cnt), true);

            if (pch_byte_cnt > 0)
            {
                byte[] byteArray = new byte[pch_byte_cnt];

                Marshal.Copy(ptr.getPtr(), byteArray, 0, pch_byte_cnt);


                // The stream is rewound after writing so the Bitmap reads it from the start, and is
                // never disposed, because a Bitmap needs its stream to stay open for its lifetime.
                MemoryStream ms = new MemoryStream();
                ms.Write(byteArray, 0, byteArray.Length);
                ms.Position = 0;

                return new Bitmap(ms);
            }


            return null;
        }

        /// <summary>
        /// Tries the pad setting stored in the registry first and searches only when none is stored
        /// or the stored one fails; returns whether the driver found a pad.
        /// </summary>
        public bool SearchForPad()
        {
          
            string driverSetting = null;

            Console.WriteLine("Looking for signiturePad");

            // read driver key from registry, if exists, do not blind-search
            try
            {
                // Registry.GetValue returns null when the key is missing and the FalseString
                // default when the value is missing, and both count as no stored setting below.
                driverSetting = (String)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\StepOver\\Driver", "PadSettings", Boolean.FalseString);
            }

            // no driver seetings set up in registry, search will run and be saved
            catch (Exception ex)
            {
                Console.WriteLine("Driver Key not in registry: running driver setup");
                SopadDLL.SOPAD_checkConnectedPad(licenseKey, true, false, true, PadSettings.getPtr());
                // The nested call's result is discarded; this call then carries on with
                // driverSetting still null.
                SearchForPad(); // run search again, now we will have a key in the registry
            }

            if (driverSetting != null && driverSetting != Boolean.FalseString)
            {
                PadSettings = IntPtrWrapper.CreateUTF8StringPtr(driverSetting);
                search = false;
            }

            bool bRet = SopadDLL.SOPAD_checkConnectedPad(licenseKey, this.search, false, this.search, PadSettings.getPtr());
            // check setting from registry failed. do the search anyway
            if (search == false && bRet == false)
            {
                // The stored setting no longer matches a connected pad, so fall back to a full
                // search that saves new settings into a fresh 256-byte buffer.
                PadSettings = IntPtrWrapper.CreatePtr(256);
                bRet = SopadDLL.SOPAD_checkConnectedPad(licenseKey, true, false, true, PadSettings.getPtr());
            }


            return bRet;
        }

        

        /// <summary>
        /// Runs the whole capture synchronously: it finds a pad, starts capture, sleeps for the
        /// timeout and stops capture, which fires the callbacks before this method returns; returns
        /// false when no pad is found or an exception is thrown.
        /// </summary>
        public bool StartCapture()
        {
         
            // From here the finalizers free these unmanaged buffers once the wrappers become
            // unreachable.
            PadSettings.AutoFree = true;
            PadID.AutoFree = true;
            TimeStamp.AutoFree = true;

            bool padFound = this.SearchForPad();
           
            Console.WriteLine("PadSettings: " + Marshal.PtrToStringAnsi(PadSettings.getPtr()));

            if (!padFound)
            {
                Console.WriteLine("Failed to find signiture pad");
                return false;
            }
           
                try
                {
                    Console.WriteLine("Starting Capture");
                     // start signing

                    bool signature = SopadDLL.SOPAD_startCapture(licenseKey, false, false, false, false, PadSettings.getPtr());

                    Console.WriteLine("StartCapture(): " + signature);


                    // The wait is fixed: with timeOut 15000 the thread sleeps 15 seconds however
                    // soon signing ends.
                    if (signature)
                    {
                        // wait for signing to finish
                       Thread.Sleep(this.timeout);
                    }
                    // StopCapture runs even when capture did not start, so the callbacks fire in
                    // that case too.
                    this.StopCapture();
                    
                    return signature;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                return false;
           
        }

        /// <summary>
        /// Ends capture so the driver can fill PadID and TimeStamp, then invokes each registered
        /// callback on this thread in registration order.
        /// </summary>
        public void StopCapture()
        {
            Console.WriteLine("stopping Capture");
            SopadDLL.SOPAD_stopCapture(PadID.getPtr(), TimeStamp.getPtr());
            Console.WriteLine("current time: " + DateTime.Now);

            /* fire the current callbacks */
            foreach (SignerCallback callback in Callbacks)
            {
                callback();
            }
        }

        /// <summary>
        /// Initializes the driver, enables pen drawing and disables mouse drawing; on an exception
        /// it logs it and waits for a console line before returning false.
        /// </summary>
        public bool Initilize()
        {
            

            Console.WriteLine("Starting Signiture pad System");
            try
            {
          
                Console.WriteLine("setting driver paramaters");
                SopadDLL.SOPAD_initialize();

                SopadDLL.SOPAD_SetDriverLong(LongDriverKeys.ALLOW_PEN_DRAW, 1);
                SopadDLL.SOPAD_SetDriverLong(LongDriverKeys.ALLOW_MOUSE_DRAW, 0);                    

                return true;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex);
                Console.ReadLine();
            }

            return false;
        }

        /// <summary>
        /// Callbacks accumulate, so adding the same delegate twice makes it run twice.
        /// </summary>
        public void SetOnDoneCallback(SignerCallback callback)
        {
            this.Callbacks.Add(callback);
        }

        /// <summary>
        /// Must come before StartCapture for the timeout to apply; a null config throws here.
        /// </summary>
        public void SetConfig(SignerConfig config)
        {
            this.config = config;
            this.timeout = this.config.timeOut;
        }



        public SimpleSignerCommon.SimpleSinger.SignerConfig GetConfig()
        {
            return this.config;
        }



        /// <summary>
        /// Logs the exception and stops capture like StopCapture, but fires no callbacks.
        /// </summary>
        private void FatalException(System.Exception e)
        {
            Console.WriteLine(e);
            Console.WriteLine(e.StackTrace);
            SopadDLL.SOPAD_stopCapture(PadID.getPtr(), TimeStamp.getPtr());
        }



    }
}
