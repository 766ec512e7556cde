/*
 * Byte layouts whose Marshal.SizeOf sizes the PadID and TimeStamp buffers that SOPAD_stopCapture
 * fills, 5 and 6 bytes, with fields in declaration order.
 */
namespace ObleZa
{
    public struct GMTStamType
    {
        public byte years; //add 2000 to get real year. Range is 0-99 (2000-2099)
        public byte months; // (0-11)
        public byte days; // (0-30)
        public byte hours; // (0-23)
        public byte minutes; // (0-59)
        public byte seconds; // (0-59)
    }


    public struct PidType
    {
        public byte b1;
        public byte b2;
        public byte b3;
        public byte b4;
        public byte b5;   
    }


}
