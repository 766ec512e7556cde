using System;

namespace ObleZa.Hardware
{

    /// <summary>
    /// The following long values can be modified in the driver (P Long Value)
    /// </summary>
    public static class LongDriverKeys
    {
        /// <summary>
        /// bitwise drivers options see BitWiseDriverOptions
        /// </summary>
        public const int BITWISE_DRVIER_FUNCT = 0;
        /// <summary>
        /// Signature Signed Callback Pointer
        /// </summary>
        public const int ON_SIGN_FINISHED_PTR = 4;

        /// <summary>
        /// Signature timeout Value
        /// </summary>
        public const int TIMEOUT = 5;

        /// <summary>
        /// Set to 0 in Initilize to block mouse drawing.
        /// </summary>
        public const int ALLOW_MOUSE_DRAW = 59;
        /// <summary>
        /// Set to 1 in Initilize to allow pen drawing.
        /// </summary>
        public const int ALLOW_PEN_DRAW = 48;
    }


    /// <summary>
    /// The following string values can be modified in the driver (P String Value)
    /// </summary>
    public static class StringDriverKeys
    {
        /// <summary>
        /// Setting Certificate
        /// </summary>
        public const int CERTIFICATE = 3;
    }

    /// <summary>
    /// Options for BITWISE_DRVIER_FUNCT = 0, driver functionality (P Long Value)
    /// </summary>
    public static class BitWiseDriverOptions
    {
        /// <summary>
        /// Skip pad check on SOPAD_startCapture
        /// </summary>
        public const int DRIVER_OPTION1_DONT_CHECK_PAD_ON_STARTCAPTURE = 2;
        /// <summary>
        /// Search for all types of connected pads in SOPAD_checkConnectedPad
        /// </summary>
        public const int DRIVER_OPTION1_BLIND_SEARCH_IN_CHECKPAD = 32;


    }
}
