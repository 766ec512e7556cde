/*
 * Capture settings: timeOut in milliseconds, output folder and name joined as-is, console-or-file
 * logging.
 */
namespace SimpleSignerCommon.SimpleSinger
{
	public class SignerConfig
	{
		public int timeOut { get; set; }

		public string filePath { get; set; }

		public string fileName { get; set; }

		public bool logToConsole { get; set; }

	}
}
