/*
 * Runs one signature capture: it builds a SignerConfig from four name=value arguments or from
 * SignerConfig.xml, optionally redirects console output to logging.txt, logs the arguments and
 * config, then initializes a SignerUnmanaged and starts capture. Capture blocks for the configured
 * time and then invokes SigningDone, which scales and saves the image and closes the log.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleSignerCommon.Helpers;

namespace ObleZa
{
	using SimpleSignerCommon;
    using System;
    using SimpleSignerCommon.SimpleSinger;


    class Program
	{
		static ISigner signer ;

		private static StreamWriter sw;

		static void Main(string[] args)
		{
			SignerConfig c = null;

			// With fewer than four arguments the whole config comes from SignerConfig.xml in the
			// executable's folder; otherwise all four keys must be given, e.g. -timeOut=15000
			// -logToConsole=false -filePath=C:\sig\ -fileName=a.png.
			if (args.Length < 4)
			{
				c = XmlHelper.Instance.DeSerialize<SignerConfig>(File.ReadAllText(pathHelper.getLocalFolder() +"SignerConfig.xml"));
			}
			else
			{
				c = new SignerConfig();
				c.fileName = ParseArgs(args)["-fileName"];
				c.filePath = ParseArgs(args)["-filePath"];
				c.logToConsole = Boolean.Parse(ParseArgs(args)["-logToConsole"]);
				c.timeOut = Int32.Parse(ParseArgs(args)["-timeOut"]);
			}

			if (!c.logToConsole)
			{
				// Append mode keeps the lines from earlier runs, and AutoFlush writes each line at
				// once, so the log holds everything written before an abrupt exit.
				var fs = new FileStream(pathHelper.getLocalFolder() +"logging.txt", FileMode.Append);
				sw = new StreamWriter(fs) { AutoFlush = true };
				Console.SetOut(sw);
			}


			Console.WriteLine();
			Console.WriteLine("Start date: " + DateTime.Now);

			Console.WriteLine();
			Console.WriteLine("startup args: ");
			foreach (string s in args)
			{
			    Console.WriteLine(" " + s);
			}

			Console.WriteLine();
			Console.WriteLine("Config values: ");
			foreach (var prop in typeof(SignerConfig).GetProperties())
			{
				Console.WriteLine(" " + prop.Name + ": " + prop.GetValue(c, null));
			}

			Console.WriteLine();

			signer = new SignerUnmanaged();
			signer.SetConfig(c);
         
			bool result = signer.Initilize();

			if (result)
			{
			    signer.SetOnDoneCallback(SigningDone);
                signer.StartCapture();
			}
		}

		/// <summary>
		/// Splits each argument at its first '=' only, so a value may itself contain '='; a
		/// repeated key makes ToDictionary throw.
		/// </summary>
		private static Dictionary<string,string> ParseArgs(string[] args)
		{
			if(args == null || args.Length > 1)
			{
				return args.Select(s => s.Split(new[] { '=' }, 2)).ToDictionary(s => s[0], s => s[1]);
			}
			return null;
		}

        static void SigningDone()
        {
			Console.WriteLine("signing finished");

			var img = signer.GetImage();

			if (img != null)
			{
				// The copy is scaled to exactly 350 by 150 pixels, then saved as PNG at filePath
				// plus fileName joined as-is, so filePath needs its trailing separator and the
				// extension in fileName does not change the format.
				img  = new System.Drawing.Bitmap(img, 350, 150);
				Console.WriteLine("Got managed image: " + img);

				try
				{
					Console.WriteLine("Writing Image to drive: " + signer.GetConfig().filePath + signer.GetConfig().fileName);
					img.Save(signer.GetConfig().filePath + signer.GetConfig().fileName, System.Drawing.Imaging.ImageFormat.Png);
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					Console.WriteLine(e.StackTrace);
					Console.WriteLine(e.Source);
					Console.WriteLine(e.InnerException);
				}
			}
			else
			{
				Console.WriteLine("No Image detected");
			}

			

			var standardOutput = new StreamWriter(Console.OpenStandardOutput());

			Console.SetOut(standardOutput);
			
			if (sw != null )
			{
				
				// The writer flushes as it writes; closing releases logging.txt.
				sw.Close();
			}

			
		}


    }
}
