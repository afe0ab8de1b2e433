/*
 * Runs fwxmlcp.exe as a separate process and checks three ways it stops with exit code 2: no
 * argument, a path that does not exist, and an existing file on a machine without an NTFS boot
 * drive.
 */
using System.IO;
using Xunit;

namespace Program.Tests
{
    public class FirmwareXmlCopierTests
    {
        [Fact]
        public void NoArgumentPrintsUsage()
        {
            ProcessRunner run = ProcessRunner.Run("fwxmlcp.exe", null);

            Assert.Equal(2, run.ExitCode);
            Assert.Contains("Usage: fwxmlcp file", run.Output);
        }

        [Fact]
        public void MissingFileIsReportedOnStandardError()
        {
            ProcessRunner run = ProcessRunner.Run("fwxmlcp.exe", null, "/no/such/firmware.xml");

            Assert.Equal(2, run.ExitCode);
            // The missing-file message goes to standard error, while usage and boot-drive messages
            // are checked on standard output.
            Assert.Contains("The file /no/such/firmware.xml could not be found.", run.Error);
        }

        [Fact]
        public void WithoutNtfsBootDriveNothingIsCopied()
        {
            string file = Path.Combine(ProcessRunner.NewFolder(), "firmware-test.xml");
            File.WriteAllText(file, "<firmware />");

            ProcessRunner run = ProcessRunner.Run("fwxmlcp.exe", null, file);

            Assert.Equal(2, run.ExitCode);
            Assert.Contains("Could not find the boot drive!", run.Output);
            Assert.DoesNotContain("copied", run.Output);
            // The copy would land at the root under the same file name, so its absence together
            // with no "copied" text shows nothing was written.
            Assert.False(File.Exists("/firmware-test.xml"));
        }
    }
}
