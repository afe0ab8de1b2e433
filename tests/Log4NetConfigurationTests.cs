/*
 * Reads the log4net template embedded in the GalvaNex assembly and resolves it for a tool name and
 * folder. It then checks which log files receive warning and fatal events. Text that is not XML,
 * or a configuration element holding only appSettings, must be refused with ArgumentException.
 */
using System;
using System.IO;
using log4net;
using Telvonex.Diagnostics;
using Xunit;

namespace Program.Tests
{
    public class Log4NetConfigurationTests
    {
        [Fact]
        public void ShippedTemplateResolvesAndWritesLogFiles()
        {
            string template;
            using (Stream stream = typeof(GalvaNex.Program).Assembly.GetManifestResourceStream("GalvaNex.log4net.config"))
            using (var reader = new StreamReader(stream))
            {
                template = reader.ReadToEnd();
            }

            string folder = ProcessRunner.NewFolder();
            // The tool name becomes part of each file name checked below: Tool.log,
            // Tool.warnings.log and _Tool.FATAL.log in the given folder.
            new Log4NetConfiguration(template).ResolveTemplate("Tool", folder).Activate();
            LogManager.GetLogger("Program.Tests").Warn("warning line");
            LogManager.GetLogger("Program.Tests").Fatal("fatal line");
            // Shutting the repository down flushes and closes the appenders, so the files are
            // complete before they are read.
            LogManager.ShutdownRepository();

            Assert.Contains("warning line", File.ReadAllText(Path.Combine(folder, "Tool.log")));
            Assert.Contains("warning line", File.ReadAllText(Path.Combine(folder, "Tool.warnings.log")));
            // The FATAL file must not hold the warning, while both other files must hold it.
            Assert.DoesNotContain("warning line", File.ReadAllText(Path.Combine(folder, "_Tool.FATAL.log")));
            Assert.Contains("fatal line", File.ReadAllText(Path.Combine(folder, "_Tool.FATAL.log")));
        }

        [Theory]
        [InlineData("not xml")]
        [InlineData("<configuration><appSettings /></configuration>")]
        public void InvalidConfigurationTextIsRefused(string text)
        {
            Assert.Throws<ArgumentException>(() => new Log4NetConfiguration(text));
        }
    }
}
