using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Pelrevio.Device;
using Xunit;

namespace Pelrevio.Tests
{
    /// <summary>The vault server stand-in, started once for the tests on a free loopback port.</summary>
    public sealed class VaultServer : IDisposable
    {
        readonly Process process;

        public VaultServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Uri = new Uri($"http://127.0.0.1:{port}");

            string bin = AppContext.BaseDirectory;
            string root = bin;
            while (!File.Exists(Path.Combine(root, "Pelrevio.slnx")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string configuration = new DirectoryInfo(bin).Parent.Name;
            string server = Path.Combine(root, "stubs", "VaultServer", "bin", configuration, "net10.0", "VaultServer.dll");
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --urls {Uri}") { RedirectStandardOutput = true, RedirectStandardError = true });
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("the vault server stand-in did not start");
        }

        public Uri Uri { get; }

        /// <summary>A call to the stand-in's own endpoints (the user's phone or mailbox).</summary>
        public string Call(HttpMethod method, string path)
        {
            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
                return client.Send(new HttpRequestMessage(method, new Uri(Uri, path))).Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<VaultServer>
    {
    }

    /// <summary>A fresh phone for one test: its own app data, the app started from the launcher.</summary>
    public class Phone
    {
        public Phone(VaultServer server)
        {
            Device = new AndroidDevice(Path.Combine(Path.GetTempPath(), "pelrevio-phone-" + Guid.NewGuid().ToString("N")), server.Uri);
        }

        public AndroidDevice Device { get; }

        /// <summary>Runs the commands in order, failing at the first that is refused; answers the last screen.</summary>
        public string Do(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
            {
                screen = Device.Do(command);
                Assert.False(screen.StartsWith("!"), command + " was refused: " + screen);
            }
            return screen;
        }

        /// <summary>Looks at the screen until it shows the text.</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            string screen = Device.Look();
            for (var end = DateTime.Now.AddSeconds(seconds); !screen.Contains(text) && DateTime.Now < end; screen = Device.Look())
                Thread.Sleep(100);
            Assert.Contains(text, screen);
            return screen;
        }

        /// <summary>Signs in on the Local Box data centre with a seed user's password and the organization key.</summary>
        public string SignIn(string email, string password, bool rememberMe = false)
        {
            Device.Start();
            return Do(new[]
            {
                "tap Log in with Pelrevio",
                "type #tbxUsername godmode",
                "type #tbxUsername " + email,
                "type #tbxPassword " + password,
                "type #tbxPassphrase ACME-ORG-KEY-2024",
                "pick #ddlCountry Local Box",
            }.Concat(rememberMe ? new[] { "toggle #cbxRememberMe" } : new string[0]).Concat(new[] { "tap #btnLogin" }).ToArray());
        }
    }
}
