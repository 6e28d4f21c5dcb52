using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using sydeTix.AmIOn;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The command-line tools, each through its own classes as its Main runs them.
    /// </summary>
    [Collection("ActiveProfile")]
    public class ToolsTests
    {
        private static readonly string Bin = Path.GetDirectoryName(typeof(ToolsTests).Assembly.Location);

        private static int Run(string program, params string[] args)
        {
            AppDomain domain = AppDomain.CreateDomain(program);
            try
            {
                return domain.ExecuteAssembly(Path.Combine(Bin, program), args);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// The first key of the path that is not in the registry yet, to delete afterwards.
        /// </summary>
        private static string FirstMissingKey(string path)
        {
            string[] names = path.Split('\\');
            for (int i = 1; i <= names.Length; i++)
            {
                string key = string.Join("\\", names, 0, i);
                if (Registry.LocalMachine.OpenSubKey(key) == null)
                    return key;
            }
            return null;
        }

        [Fact]
        public void CblRegistrar64ActsOnlyOnAKnownCommandAndTheProvidersRegistration()
        {
            const string Plap = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\PLAP Providers";
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NGC", "Logs", "CblRegistrar64.log");
            string created = FirstMissingKey(Plap + @"\{00000000-0000-0000-0000-000000000001}");
            Func<string[], string> run = args =>
            {
                long start = File.Exists(log) ? new FileInfo(log).Length : 0;
                Run("CblRegistrar64.exe", args);
                using (var reader = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    reader.Seek(start, SeekOrigin.Begin);
                    return new StreamReader(reader).ReadToEnd();
                }
            };
            try
            {
                // another provider is registered, not this one (Mono's registry keeps key names in
                // lower case, so this one's upper-case GUID is never found here)
                Registry.LocalMachine.CreateSubKey(Plap + @"\{00000000-0000-0000-0000-000000000001}").Close();

                Assert.Contains("Invalid arguments", run(new[] { "/register" }));
                Assert.Contains("Unknown command passed /Register", run(new[] { "/Register", "PLAP" }));
                string plap = run(new[] { "/unregister", "plap" });
                Assert.Contains("Provider not found in registry", plap);
                Assert.Contains("Provider is not registered, no action", plap);
                Assert.Contains("Failed to open registry key", run(new[] { "/unregister", "CP" }));
            }
            finally
            {
                if (created != null)
                    Registry.LocalMachine.DeleteSubKeyTree(created, false);
            }
        }

        [Fact]
        public void ValroVikFindsTheInstalledProfileAndWritesItsUninstallScript()
        {
            Type utility = Assembly.LoadFrom(Path.Combine(Bin, "valroVik.exe")).GetType("sydeTix.valroVik.RemoveProfileUtility");
            Func<string, object[], object> call = (name, args) =>
            {
                try
                {
                    return utility.GetMethod(name).Invoke(null, args);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            };
            string programFiles = Path.Combine(Path.GetTempPath(), "valroVik-" + Guid.NewGuid().ToString("N"));
            string infoDir = Path.Combine(programFiles, "InstallShield Installation Information");
            string variable = IntPtr.Size == 8 ? "ProgramFiles(x86)" : "ProgramFiles";
            string oldProgramFiles = Environment.GetEnvironmentVariable(variable);
            bool existed = Registry.LocalMachine.OpenSubKey(@"Software\sydeTix") != null;
            try
            {
                Func<string, string> installFolder = id =>
                {
                    string dir = Path.Combine(infoDir, "{AB6FFA58-F491-11D3-8951-0000000" + id + "}");
                    Directory.CreateDirectory(dir);
                    foreach (string file in new[] { "setup.exe", "setup.ilg", "layout.bin", "data1.cab" })
                        File.WriteAllText(Path.Combine(dir, file), "");
                    return dir;
                };
                Environment.SetEnvironmentVariable(variable, programFiles);
                Assert.Null(call("GetProfileInfo", new object[0]));

                using (var engine = Registry.LocalMachine.CreateSubKey(@"Software\sydeTix\sydeTixConnectEngine"))
                {
                    engine.SetValue("sydeTixAppName", "sydeTixConnect");
                    engine.SetValue("InstallPath", @"C:\Program Files\sydeTix");
                }
                Registry.LocalMachine.CreateSubKey(@"Software\sydeTix\sydeTixConnect\3.6.2").Close();
                // the version is registered, its installer folder is not
                Assert.Throws<DirectoryNotFoundException>(() => call("GetProfileInfo", new object[0]));
                Directory.CreateDirectory(Path.Combine(infoDir, "{AB6FFA58-F491-11D3-8951-000000054321}"));
                Assert.Contains("no viable", Assert.ThrowsAny<Exception>(() => call("GetProfileInfo", new object[0])).Message);

                string installer = installFolder("12345");
                object profile = call("GetProfileInfo", new object[0]);
                Assert.Contains("ProfileId        : 12345", profile.ToString());
                Assert.Contains("Version          : 3.6.2", profile.ToString());
                Assert.Equal(installer, profile.GetType().GetProperty("InstallShieldPath").GetValue(profile));

                string script = (string)call("CreateInstallShieldScript", new[] { profile });
                Assert.Contains("[{AB6FFA58-F491-11D3-8951-000000012345}-DlgOrder]", File.ReadAllText(script));
                File.Delete(script);

                installFolder("54321");
                Assert.Contains("More than one viable", Assert.ThrowsAny<Exception>(() => call("GetProfileInfo", new object[0])).Message);

                string result = Path.Combine(programFiles, "setup.log");
                File.WriteAllText(result, "[Application]\r\nName=sydeTixConnect\r\n[ResponseResult]\r\nResultCode=-3\r\n");
                Assert.Equal(-3, call("ParseLogFileForResult", new object[] { result }));
                File.WriteAllText(result, "[ResponseResult]\r\n");
                Assert.ThrowsAny<Exception>(() => call("ParseLogFileForResult", new object[] { result }));
            }
            finally
            {
                Environment.SetEnvironmentVariable(variable, oldProgramFiles);
                Registry.LocalMachine.DeleteSubKeyTree(existed ? @"Software\sydeTix\sydeTixConnectEngine" : @"Software\sydeTix", false);
                if (existed)
                    Registry.LocalMachine.DeleteSubKeyTree(@"Software\sydeTix\sydeTixConnect", false);
                Directory.Delete(programFiles, true);
            }
        }

        [Fact]
        public void LorneFenRelaysTheAmIOnTestOfTheConfiguredEndpoint()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            TextWriter relay = TextWriter.Synchronized(output);
            // the relay thread writes while the test reads: read under the writer's own lock
            Func<string> text = () => { lock (relay) return output.ToString(); };
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, 200, "lorneFen probe")))
            {
                try
                {
                    AmIOnHelper.Configure(new AmIOnConfig(new List<AmIOnURL> { new AmIOnURL(server.Url, "lorneFen", "lorneFen probe") }));
                    Console.SetOut(relay);
                    // lorneFen starts its relay and sends the test to the bus, which is not
                    // reached here; the engine's AmIOn test then runs as the service runs it
                    new lorneFen.OMTests().TestAmION(lorneFen.OutPutType.CONSOLE);
                    new AmIOnHelper().TestAmIOn(true);
                    // the outcome line, which comes after "Performing Internet detection test ..."
                    for (int i = 0; i < 100 && !text().Contains("- Internet detection test "); i++)
                        Thread.Sleep(100);
                }
                finally
                {
                    Console.SetOut(console);
                    AmIOnHelper.Configure(null);
                    if (!text().Contains("- Internet detection test "))
                    {
                        // release the relay thread, which would keep the runner alive
                        using (var pipe = new NamedPipeClientStream(".", "omVerbosePipe", PipeDirection.Out))
                            pipe.Connect(2000);
                    }
                }
            }
            string relayed = text();
            Assert.Contains(": Starting AmION Tests", relayed);
            Assert.Contains(": Using configured URLs", relayed);
            Assert.Contains(": ------------------- Internet detection test ", relayed);
        }

        [Fact]
        public void TheServerTestsAskForTheProxyPasswordWhenOnlyTheUserIsGiven()
        {
            Assert.Equal("Please provide password for proxy authentication",
                sydeTix.OMTestUtilHelper.TestUtilHelper.PerformTest(sydeTix.OMTestUtilHelper.TestSuite.SERVERTESTS, "true account bob"));
        }

        [Fact]
        public void TalnoDorNoticesANewInstanceOfAListedApplicationAndForgetsItWhenItEnds()
        {
            var profile = new TempActiveProfile("ToolsTests");
            string app = Path.Combine(profile.Folder, "tdwatched");
            var monitor = new sydeTix.talnoDor.ApplicationMonitor();
            Func<string, bool> call = name => (bool?)typeof(sydeTix.talnoDor.ApplicationMonitor)
                .GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(monitor, null) ?? true;
            var seen = (Dictionary<string, List<int>>)typeof(sydeTix.talnoDor.ApplicationMonitor)
                .GetField("_allInstances", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(monitor);
            Process instance = null;
            try
            {
                File.Copy("/bin/sleep", app);
                Assert.False(call("InitializeApplicationList"));

                File.WriteAllText(Path.Combine(profile.Folder, "AutoConnectAppDB.xml"),
                    "<AutoConnectAppDB><Applications><Application appname=\"tdwatched\" connecttype=\"vpn\" /><Application connecttype=\"vpn\" /></Applications></AutoConnectAppDB>");
                Assert.True(call("InitializeApplicationList"));
                call("RefreshAppCache");
                Assert.Empty(seen);

                instance = Process.Start(new ProcessStartInfo(app, "30") { UseShellExecute = false });
                for (int i = 0; i < 100 && Process.GetProcessesByName("tdwatched").Length == 0; i++)
                    Thread.Sleep(100);
                // a new instance triggers the connect (through the bus) and is remembered
                call("CheckNewInstances");
                Assert.Equal(new List<int> { instance.Id }, seen["tdwatched"]);

                instance.Kill();
                instance.WaitForExit();
                call("CheckNewInstances");
                Assert.Empty(seen);
            }
            finally
            {
                if (instance != null && !instance.HasExited)
                    instance.Kill();
                profile.Dispose();
            }
        }
    }
}
