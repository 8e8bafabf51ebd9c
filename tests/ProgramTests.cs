using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Example.Tests
{
    public class ProgramTests
    {
        private static readonly string ProgramExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe");

        [Fact]
        public void NoArgumentsSaysBadUse()
        {
            Assert.Contains("Bad use of the software", Run(ProgramExe, "").Output);
        }

        private class Result
        {
            public string Output;
            public int ExitCode;
        }

        private static Result Run(string exe, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return new Result { Output = output, ExitCode = process.ExitCode };
            }
        }
    }
}
