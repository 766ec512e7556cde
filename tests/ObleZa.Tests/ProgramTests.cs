/*
 * End-to-end tests that launch the exe under mono in a temporary folder created for each test. Pen
 * strokes go to the child through a file named by SOPAD_PAD. The tests then check what the child
 * printed, the PNG it saved, logging.txt, and the registry file mono keeps under HOME. xUnit
 * builds a new instance for every test, so the constructor's copies and Dispose's cleanup give
 * each test its own folder.
 */
namespace ObleZa.Tests
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using Xunit;

    /// <summary>
    /// Each test starts ObleZa.exe under mono, as a user would, against the driver's stand-in.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Each line holds one "x y" point, and a blank line ends a stroke. The first stroke runs
        /// horizontally from (100,150) to (700,150), and the second runs vertically from (400,20)
        /// to (400,280).
        /// </summary>
        private const string TwoStrokes = "100 150\n700 150\n\n400 20\n400 280\n";

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so runs never share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "obleza-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "ObleZa.exe", "SignerConfig.xml", "libsopadd2c.so" })
            {
                // File.Copy throws if any of the three files is missing from the test output
                // directory, which fails the test before the exe starts.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes the pen file, the saved PNGs, logging.txt and the
            // .mono registry tree.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs the exe from its folder, with HOME (and so the registry) there too; returns what it printed.
        /// </summary>
        private string Run(string penInput, params string[] args)
        {
            // The arguments are joined with plain spaces and no quoting, so no argument may
            // contain a space.
            var info = new ProcessStartInfo("mono", "ObleZa.exe " + string.Join(" ", args))
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // This makes mono ignore case and accept backslashes in file paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Mono's registry lives under HOME, which puts the stored pad settings at
            // StoredPadSettings.
            info.EnvironmentVariables["HOME"] = folder;
            // Fresh heap memory is filled with nonzero bytes, so a string read past its end shows.
            info.EnvironmentVariables["GLIBC_TUNABLES"] = "glibc.malloc.tcache_count=0";
            info.EnvironmentVariables["MALLOC_PERTURB_"] = "165";
            // The parent's values are removed so they can't change where the library is found or
            // which pen file is read.
            info.EnvironmentVariables.Remove("LD_LIBRARY_PATH");
            info.EnvironmentVariables.Remove("SOPAD_PAD");
            // With null, SOPAD_PAD stays unset, and the tests expect "Failed to find signiture
            // pad". An empty string writes an empty pen file instead, and the tests expect "No
            // Image detected".
            if (penInput != null)
            {
                string pen = Path.Combine(folder, "pen.txt");
                File.WriteAllText(pen, penInput);
                info.EnvironmentVariables["SOPAD_PAD"] = pen;
            }

            using (Process process = Process.Start(info))
            {
                // Closing stdin means any read from it gets end of file rather than waiting.
                process.StandardInput.Close();
                // Stderr is drained asynchronously while stdout is read, so a full pipe can't
                // stall the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Stderr is appended after stdout, so the order between the two streams is lost
                // and the assertions use only Contains.
                return output + error.Result;
            }
        }

        private static string[] Args(string filePath = "./", string logToConsole = "true")
        {
            // The default "./" resolves against the working directory, which is the test folder.
            return new[] { "-fileName=sig.png", "-filePath=" + filePath, "-logToConsole=" + logToConsole, "-timeOut=200" };
        }

        private string Png => Path.Combine(folder, "sig.png");

        /// <summary>
        /// This is the values file for the driver key that the program's settings are saved under.
        /// </summary>
        private string StoredPadSettings => Path.Combine(folder, ".mono/registry/CurrentUser/software/stepover/driver/values.xml");

        [Fact]
        public void FourArgumentsSaveTheStrokesScaledTo350x150()
        {
            string output = Run(TwoStrokes, Args());

            Assert.Contains("Writing Image to drive: ./sig.png", output);
            using (var image = new Bitmap(Png))
            {
                Assert.Equal(new Size(350, 150), image.Size);
                // The strokes fall at y = 150 and x = 400 on the 800 x 300 pad.
                Assert.True(image.GetPixel(80, 75).GetBrightness() < 0.5f);
                // Scaling 800 x 300 to 350 x 150 uses 0.4375 horizontally and 0.5 vertically.
                // Pixel (80,75) maps to pad (183,150), on the horizontal stroke, and (175,20) maps
                // to (400,40), on the vertical one. Pixel (300,20) maps to (686,40) and (80,130)
                // maps to (183,260), both away from the strokes.
                Assert.True(image.GetPixel(175, 20).GetBrightness() < 0.5f);
                Assert.True(image.GetPixel(300, 20).GetBrightness() > 0.9f);
                Assert.True(image.GetPixel(80, 130).GetBrightness() > 0.9f);
            }
        }

        [Fact]
        public void NoArgumentsTakeTheSettingsFromSignerConfigXml()
        {
            // The folder must exist, because the config points filePath into it.
            Directory.CreateDirectory(Path.Combine(folder, "signed"));
            File.WriteAllText(Path.Combine(folder, "SignerConfig.xml"),
                "<SignerConfig><timeOut>200</timeOut><filePath>" + folder + "/signed/</filePath>" +
                "<fileName>fromxml.png</fileName><logToConsole>true</logToConsole></SignerConfig>");

            // With no arguments, every setting has to come from the XML written above.
            string output = Run(TwoStrokes);

            Assert.Contains("timeOut: 200", output);
            Assert.True(File.Exists(Path.Combine(folder, "signed", "fromxml.png")), output);
        }

        [Fact]
        public void LogToConsoleFalseAppendsEachRunToLoggingTxt()
        {
            string signed = Run(TwoStrokes, Args(logToConsole: "false"));
            // Both runs append to the same logging.txt.
            string noPad = Run(null, Args(logToConsole: "false"));

            Assert.DoesNotContain("Starting Signiture pad System", signed + noPad);
            Assert.True(File.Exists(Png));
            string logged = File.ReadAllText(Path.Combine(folder, "logging.txt"));
            Assert.Contains("Writing Image to drive", logged);
            // Searching from the last "Start date:" limits this check to the second run's entry.
            Assert.Contains("Failed to find signiture pad", logged.Substring(logged.LastIndexOf("Start date:")));
            Assert.DoesNotContain("Exception", logged + noPad);
        }

        [Fact]
        public void FoundPadIsStoredReusedAndReplacedWhenItNamesAnotherPad()
        {
            Run(TwoStrokes, Args());
            string stored = File.ReadAllText(StoredPadSettings);
            Assert.Contains("PadSettings", stored);

            // Written in another form than the driver's, so a new search would show.
            string reformatted = stored.Replace("><", ">\n  <");
            File.WriteAllText(StoredPadSettings, reformatted);
            File.Delete(Png);
            string reused = Run(TwoStrokes, Args());
            Assert.True(File.Exists(Png), reused);
            // The unchanged text shows that the reused run kept the stored settings.
            Assert.Equal(reformatted, File.ReadAllText(StoredPadSettings));

            File.WriteAllText(StoredPadSettings, "<values><value name=\"PadSettings\" type=\"string\">PAD00000000</value></values>");
            File.Delete(Png);
            string replaced = Run(TwoStrokes, Args());
            Assert.True(File.Exists(Png), replaced);
            // A stored value naming another pad is overwritten with exactly what the first search
            // saved.
            Assert.Equal(stored, File.ReadAllText(StoredPadSettings));
        }

        [Theory]
        [InlineData(null, "Failed to find signiture pad")]
        [InlineData("", "No Image detected")]
        public void NoPadOrNothingSignedSavesNoPng(string penInput, string message)
        {
            string output = Run(penInput, Args());

            Assert.Contains(message, output);
            Assert.DoesNotContain("Exception", output);
            Assert.False(File.Exists(Png));
        }

        [Fact]
        public void MissingDriverLibraryEndsWithoutCapturing()
        {
            // Without the library, the first native call fails before any pad search.
            File.Delete(Path.Combine(folder, "libsopadd2c.so"));

            string output = Run(TwoStrokes, Args());

            Assert.Contains("DllNotFoundException", output);
            Assert.DoesNotContain("Looking for signiturePad", output);
            Assert.False(File.Exists(Png));
        }

        [Fact]
        public void SaveErrorIsPrintedAndTheProgramEnds()
        {
            // The missing subfolder is not created, so saving the PNG fails.
            string output = Run(TwoStrokes, Args(filePath: folder + "/missing/"));

            Assert.Contains("Writing Image to drive: " + folder + "/missing/sig.png", output);
            // The stack trace printed for the failed save names the method that saves the image.
            Assert.Contains("at ObleZa.Program.SigningDone", output);
        }
    }
}
