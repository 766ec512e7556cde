/*
 * Signature-capture contract used by Program: initialize, configure, register a completion
 * callback, start capture, then read the image inside the callback.
 */
using System.Drawing;
using SimpleSignerCommon.SimpleSinger;

namespace SimpleSignerCommon
{
	public delegate void SignerCallback();
    public interface ISigner
    {
		bool Initilize();
		
		bool StartCapture();
		
		bool SearchForPad();

		void StopCapture();

		Bitmap GetImage();

		void SetOnDoneCallback(SignerCallback callback);

		void SetConfig(SignerConfig config);

		SignerConfig GetConfig();

    }
}
