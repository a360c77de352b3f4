/*
 * Tests startupFace's Program under NX-like conditions. NewFolder lays out a temporary install
 * folder holding a copy of the library, and CallIn runs one of Program's methods through Probe in
 * a fresh AppDomain based on that folder, then unloads it. One test runs the built example host
 * under mono and reads its output; another calls Startup_external in the test domain itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace startupFace.Tests
{
    // Made inside an AppDomain whose ApplicationBase is a laid-out install folder, as NX gives it.
    public class Probe : MarshalByRefObject
    {
        public Boolean Call(String method)
        {
            // Looks up a public static method by name and calls it with no arguments; the cast
            // unboxes its Boolean result.
            return (Boolean)typeof(Program).GetMethod(method).Invoke(null, null);
        }
    }

    // One class, so the test that changes Environment.CurrentDirectory runs alone.
    public class ProgramTests
    {
        static String NewFolder(String relative)
        {
            // A new GUID folder, in "N" form without dashes, keeps each layout apart, so
            // "PrivaLio/NX/startup" becomes temp/<guid>/PrivaLio/NX/startup.
            String folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), relative);
            Directory.CreateDirectory(folder);
            File.Copy(typeof(Program).Assembly.Location, Path.Combine(folder, "startupFace.dll"));
            return folder;
        }

        static Boolean CallIn(String baseFolder, String method)
        {
            AppDomain domain = AppDomain.CreateDomain("install", null, new AppDomainSetup { ApplicationBase = baseFolder });
            try
            {
                // Because Probe derives from MarshalByRefObject, this returns a proxy, so Call
                // runs inside the new domain and sees its ApplicationBase.
                Probe probe = (Probe)domain.CreateInstanceFromAndUnwrap(typeof(Probe).Assembly.Location, typeof(Probe).FullName);
                return probe.Call(method);
            }
            finally
            {
                // Unloading in finally drops the domain and its loaded copy even when the call
                // throws.
                AppDomain.Unload(domain);
            }
        }

        [Theory]
        [InlineData("PrivaLio", true)]
        [InlineData("privalio", true)]
        [InlineData("Other", false)]
        public void InstallMustStandTwoLevelsUnderPrivaLio(String grandparent, Boolean expected)
        {
            String folder = NewFolder(Path.Combine(grandparent, "NX", "startup"));
            Assert.Equal(expected, CallIn(folder, "isPrivaLioFolder"));
        }

        [Fact]
        public void BothNativeLibrariesMustBeInTheBaseFolder()
        {
            String folder = NewFolder("startup");
            // A folder with only 32bit.dll must fail; adding 64bit.dll must then pass.
            File.WriteAllText(Path.Combine(folder, "32bit.dll"), String.Empty);
            Assert.False(CallIn(folder, "isHaveFile"));
            File.WriteAllText(Path.Combine(folder, "64bit.dll"), String.Empty);
            Assert.True(CallIn(folder, "isHaveFile"));
        }

        [Fact]
        public void StartupRunsTheModuleInItsDllFolder()
        {
            // Climbs five levels from the test output folder to reach the example host's build
            // output.
            String startup = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../../example/NXHost/bin/PrivaLio/NX/startup"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(startup, "NXHost.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process host = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps a full pipe from stalling the child.
                String output = host.StandardOutput.ReadToEnd();
                host.WaitForExit();
                Assert.Contains("StartupUG started in " + Path.Combine(startup, "DLL"), output);
                Assert.Contains("Startup returned 0", output);
            }
        }

        [Fact]
        public void StartupExternalWithoutModuleGivesFalseAndKeepsDirectory()
        {
            // An empty DLL folder lets the directory change before the load fails.
            String dllFolder = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "DLL");
            Directory.CreateDirectory(dllFolder);
            String before = Environment.CurrentDirectory;
            try
            {
                Assert.False(Program.Startup_external());
                // The directory must be restored even though the call failed.
                Assert.Equal(before, Environment.CurrentDirectory);
            }
            finally
            {
                Directory.Delete(dllFolder);
            }
        }
    }
}
