/*
 * Runs the built program as a separate mono process and checks its console output, exit code and
 * the GIF files it writes. Each test builds its own folder of 4×4 single-colour BMP frames under a
 * new temporary directory, with write times set minutes apart so the expected frame order is
 * known. It then reads the GIFs back through System.Drawing to count frames and sample colours.
 * Error cases are matched against the message that the same failing call throws inside the test
 * process, found through MessageOf, rather than against fixed text.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Example.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// The program is expected in the test assembly's own output directory.
        /// </summary>
        private static readonly string ProgramExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe");

        [Fact]
        public void NoArgumentsSaysBadUse()
        {
            Assert.Contains("Bad use of the software", Run(ProgramExe, "").Output);
        }

        [Fact]
        public void DirJobWritesLoopingGifInCreationOrder()
        {
            string folder = NewFolder("my-frames");
            WriteFrame(Path.Combine(folder, "a.bmp"), Color.Red, -1);
            WriteFrame(Path.Combine(folder, "b.bmp"), Color.Lime, -3);
            WriteFrame(Path.Combine(folder, "c.bmp"), Color.Blue, -2);

            Run(ProgramExe, "dir-" + folder);

            using (Image gif = Image.FromFile(Path.Combine(folder, "Created.gif")))
            {
                Assert.Equal(3, gif.GetFrameCount(FrameDimension.Time));
                // Write times were set to 1, 3 and 2 minutes ago for a, b and c, so oldest-first
                // order gives b (lime), c (blue), a (red).
                Color[] expected = { Color.Lime, Color.Blue, Color.Red };
                for (int i = 0; i < 3; i++)
                {
                    gif.SelectActiveFrame(FrameDimension.Time, i);
                    Color pixel = ((Bitmap)gif).GetPixel(2, 2);
                    // The codec keeps five bits a channel, so 255 comes back as 248.
                    Assert.Equal(expected[i].R & 0xF8, pixel.R);
                    Assert.Equal(expected[i].G & 0xF8, pixel.G);
                    Assert.Equal(expected[i].B & 0xF8, pixel.B);
                }
                // In GDI+, tag 0x5100 holds frame delays in hundredths of a second, so 50 is half
                // a second; tag 0x5101 is the loop count, where 0 loops forever.
                Assert.Equal(50, BitConverter.ToInt32(gif.GetPropertyItem(0x5100).Value, 0));
                Assert.Equal(0, BitConverter.ToInt16(gif.GetPropertyItem(0x5101).Value, 0));
            }

            // This is a text file with an image extension, added before a second run over the same
            // folder.
            string bad = Path.Combine(folder, "d.bmp");
            File.WriteAllText(bad, "no image");
            string output = Run(ProgramExe, "dir-" + folder).Output;
            Assert.Contains(MessageOf(() => Image.FromFile(bad)), output);
            // "Created" followed by the output path would mean the run reported success despite
            // the bad frame.
            Assert.DoesNotContain("Created" + Path.Combine(folder, "Created.gif"), output);
        }

        [Fact]
        public void RangeJobWritesOneGifPerRecordsFolder()
        {
            string folder = NewFolder("range");
            string exe = Path.Combine(folder, "Program.exe");
            // Copying the executable puts the Records folders beside the copy that is run.
            File.Copy(ProgramExe, exe);
            // Records n holds n frames, so a GIF's frame count shows which folder it came from.
            for (int n = 1; n <= 4; n++)
            {
                Directory.CreateDirectory(Path.Combine(folder, "Records" + n));
                for (int f = 0; f < n; f++)
                {
                    WriteFrame(Path.Combine(folder, "Records" + n, f + ".bmp"), Color.Blue, -f - 1);
                }
            }
            string bad = Path.Combine(folder, "Records4", "bad.bmp");
            File.WriteAllText(bad, "no image");

            // With range 2-4, Records1 is left alone, Records2 and Records3 succeed, and Records4
            // fails on bad.bmp.
            string output = Run(exe, "x 2-4").Output;

            Assert.Contains(MessageOf(() => Image.FromFile(bad)), output);
            Assert.DoesNotContain("Created" + Path.Combine(folder, "Records4", "4.gif"), output);
            Assert.False(File.Exists(Path.Combine(folder, "Records1", "1.gif")));
            for (int n = 2; n <= 3; n++)
            {
                using (Image gif = Image.FromFile(Path.Combine(folder, "Records" + n, n + ".gif")))
                {
                    Assert.Equal(n, gif.GetFrameCount(FrameDimension.Time));
                }
            }
        }

        [Fact]
        public void RangeThatIsNoNumberPrintsTheMessage()
        {
            Result result = Run(ProgramExe, "x a-b");

            Assert.Contains(MessageOf(() => Convert.ToInt32("a")), result.Output);
            // Exit code 0 shows that the error was printed rather than ending the process.
            Assert.Equal(0, result.ExitCode);

            // With no range argument at all, the program should report an index out of range.
            result = Run(ProgramExe, "x");

            Assert.Contains(new IndexOutOfRangeException().Message, result.Output);
            Assert.Equal(0, result.ExitCode);
        }

        private static string MessageOf(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return "";
        }

        private class Result
        {
            public string Output;
            public int ExitCode;
        }

        private static Result Run(string exe, string arguments)
        {
            // The executable path is quoted so that spaces in it survive argument splitting.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Closing input means any read the program makes from the console sees end of
                // input instead of waiting.
                process.StandardInput.Close();
                // Reading all output before WaitForExit keeps a full pipe buffer from stalling the
                // child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new Result { Output = output, ExitCode = process.ExitCode };
            }
        }

        private static string NewFolder(string name)
        {
            // A new GUID directory per call keeps runs from sharing files. The "my-frames" name
            // gives the dir- argument a second hyphen.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static void WriteFrame(string path, Color color, int minutesAgo)
        {
            using (Bitmap bitmap = new Bitmap(4, 4))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(color);
                }
                bitmap.Save(path, ImageFormat.Bmp);
            }
            // The write time alone sets frame order, so each frame gets a distinct offset in
            // minutes.
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(minutesAgo));
        }
    }
}
