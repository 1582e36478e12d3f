/*
 * Runs the built program end to end over a link made by the stubs/serial-link script, with the
 * program on one end and the test acting as the meter on the other. The test types a command,
 * checks the framed bytes that arrive, writes back a heat frame and a water frame, and waits for
 * their JSON. Closing standard input must then end the program with exit code 0 after
 * Disconnected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SmartMeter_Amr_Demo;
using Xunit;

namespace SmartMeter_Amr_Demo.Tests
{
    public class StartTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Polls every 50 ms under the lock the output handlers take, for up to 20 seconds, and
        /// fails with the output seen so far.
        /// </summary>
        private static void WaitFor(StringBuilder output, string expected)
        {
            DateTime end = DateTime.Now + Wait;
            string text = null;
            while (DateTime.Now < end)
            {
                lock (output)
                {
                    text = output.ToString();
                }
                if (text.Contains(expected))
                {
                    return;
                }
                Thread.Sleep(50);
            }
            Assert.Fail(text);
        }

        [Fact]
        public void StartSendsCommandsAndPrintsReadings()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string root = bin;
            // Walks up from the build folder to the first folder holding stubs/serial-link.
            while (!File.Exists(Path.Combine(root, "stubs/serial-link")))
            {
                root = Path.GetDirectoryName(root);
            }
            // A fresh name on each run; the script gets {link}A and {link}B, and {link}A is also
            // the program's PORT argument.
            string link = Path.Combine(Path.GetTempPath(), "amr" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo info = new ProcessStartInfo("bash", string.Format("\"{0}\" {1}A {1}B mono \"{2}\" {1}A",
                Path.Combine(root, "stubs/serial-link"), link, Path.Combine(bin, "SmartMeter_Amr_Demo.exe")));
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            StringBuilder output = new StringBuilder();
            Process process = Process.Start(info);
            try
            {
                DataReceivedEventHandler collect = delegate(object sender, DataReceivedEventArgs e) { lock (output) { output.AppendLine(e.Data); } };
                process.OutputDataReceived += collect;
                process.ErrorDataReceived += collect;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                WaitFor(output, "Connected");
                // A buffer size of 1 turns off FileStream buffering, so each Write reaches the
                // link at once.
                using (FileStream meter = new FileStream(link + "B", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                {
                    process.StandardInput.WriteLine("6820785634120000000103901F00");
                    byte[] command = new byte[16];
                    // Read may return fewer bytes than asked, so this loops until 16 bytes have
                    // arrived; the timed Wait makes a silent link fail the test instead of hanging
                    // it.
                    Task<int> read = Task.Run(delegate() { int count = 0; while (count < command.Length) { count += meter.Read(command, count, command.Length - count); } return count; });
                    Assert.True(read.Wait(Wait));
                    Assert.Equal("6820785634120000000103901F00E716", ParseData.BytesToHexStr(command));

                    byte[] heat = ParseData.HexStrToBytes(ParserTests.HeatFrame);
                    meter.Write(heat, 0, heat.Length);
                    WaitFor(output, "{\"meter\":\"12345678\", \"category\":\"20\", \"result\":\"0\", \"data1\":\"12.34\"");
                    byte[] water = ParseData.HexStrToBytes(ParserTests.WaterFrame);
                    meter.Write(water, 0, water.Length);
                    WaitFor(output, "{\"meter\":\"87654321\", \"category\":\"10\", \"result\":\"0\", \"data1\":\"1234.5\"");
                }
                process.StandardInput.Close();
                Assert.True(process.WaitForExit((int)Wait.TotalMilliseconds));
                // The timed wait can return before the asynchronous output readers finish, so this
                // call waits for them before Disconnected is looked for.
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                Assert.Contains("Disconnected", output.ToString());
            }
            finally
            {
                // The end of input stops the program, and serial-link then stops socat.
                process.StandardInput.Close();
                if (!process.WaitForExit((int)Wait.TotalMilliseconds))
                {
                    process.Kill();
                }
            }
        }
    }
}
