/*
 * Runs the host as a child process under mono and checks its output, exit code and files, to test
 * how a proxy library is built from a template beside the library. The constructor copies three
 * files into a fresh temp folder for each test, and Run starts the host there and returns its
 * combined output. Between runs, the tests edit, date or delete the template or proxy.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
    // Each test runs the example host as a child process in a fresh folder holding a copy of its
    // build output, so that each run gets its own static constructor and its own files.
    public class HostRunTests
    {
        /// <summary>
        /// Each of the four method names must appear in the output directly followed by this text,
        /// leading space included.
        /// </summary>
        private const string Tokens = " RStO12_Tafel_2_Zeile_1_1_V2020 00e8bcdb331e4ed1a15c27120e31c80e 13.0.613.0";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private string Template => Path.Combine(_folder, "ProxyDllTemplate.tpl");
        private string Proxy => Path.Combine(_folder, "00e8bcdb331e4ed1a15c27120e31c80e_Proxy.dll");

        public HostRunTests()
        {
            Directory.CreateDirectory(_folder);
            foreach (string file in new[] { "Host.exe", "RStO12_Tafel_2_Zeile_1_1_V2020.dll", "ProxyDllTemplate.tpl" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_folder, file));
        }

        private string Run(int expectedExitCode = 0)
        {
            var start = new ProcessStartInfo("mono", "Host.exe")
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process host = Process.Start(start))
            {
                // Standard error is read in the background while standard output is read to the
                // end, so neither pipe can fill and block the child while the other is drained.
                var error = host.StandardError.ReadToEndAsync();
                string output = host.StandardOutput.ReadToEnd() + error.Result;
                host.WaitForExit();
                // The output serves as the failure message, so a wrong exit code shows what the
                // host printed.
                Assert.True(host.ExitCode == expectedExitCode, output);
                return output;
            }
        }

        private void AssertAllFourReached(string output)
        {
            foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
                Assert.Contains(method + Tokens, output);
        }

        [Fact]
        public void FirstRunBuildsProxyFromTemplateAndForwardsAllFourCalls()
        {
            Assert.False(File.Exists(Proxy));
            AssertAllFourReached(Run());
            Assert.True(File.Exists(Proxy));
        }

        [Theory]
        [InlineData(-1, true)]
        [InlineData(0, false)]
        public void ProxyIsRebuiltOnlyWhenOlderThanTemplate(int proxyAgeMinutes, bool rebuilt)
        {
            Run();
            // The first run built the proxy from the unchanged template. This marks the template
            // so that only a proxy rebuilt from it prints "changed".
            File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "%Version_Proxy% changed"));
            var templateTime = new DateTime(2026, 1, 1, 12, 0, 0);
            File.SetLastWriteTime(Template, templateTime);
            // With -1 the proxy is one minute older than the template and must be rebuilt. With 0
            // the times are equal and the proxy is left as it is.
            File.SetLastWriteTime(Proxy, templateTime.AddMinutes(proxyAgeMinutes));
            string output = Run();
            AssertAllFourReached(output);
            Assert.Equal(rebuilt, output.Contains("changed"));
        }

        [Fact]
        public void TemplateThatDoesNotCompileFailsTheRun()
        {
            File.WriteAllText(Template, "public class %SubassemblyClassName_Proxy% {");
            Assert.Contains("Failed to compile assembly from source!", Run(1));
        }

        [Fact]
        public void BuiltProxyIsLoadedWhenTemplateIsMissing()
        {
            Run();
            File.Delete(Template);
            AssertAllFourReached(Run());
        }
    }
}
