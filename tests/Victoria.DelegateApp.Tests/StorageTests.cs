using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Victoria.DelegateApp.Portable.Infrastructure.Enums;
using Victoria.DelegateApp.Portable.Interfaces;
using Victoria.DelegateApp.Portable.Models.Common;
using Xunit;

namespace Victoria.DelegateApp.Tests
{
    public class StorageTests
    {
        [Fact]
        public async Task AFileIsUploadedReadBackAndDeletedInAzurite()
        {
            using var azurite = Azurite.Start();
            // Points storage at the local development emulator before the session starts.
            AppConfig.StorageConnectionString = "UseDevelopmentStorage=true";
            using var session = new PhoneSession();
            var storage = Prism.PrismApplicationBase.Current.Container.Resolve<IStorageRepository>();
            var name = $"test-{Guid.NewGuid():N}.jpg";
            // 70000 bytes in a repeating pattern, since i * 7 wraps when cast to a byte.
            var data = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();

            Assert.Equal(name, await storage.UploadFileAsync(StorageContainerType.Images, name, data));
            Assert.Equal(data, await storage.GetFileAsync(StorageContainerType.Images, name));
            // A delete returns true for an existing file and false once it is gone. Reading a
            // deleted file returns null.
            Assert.True(await storage.DeleteFileAsync(StorageContainerType.Images, name));
            Assert.False(await storage.DeleteFileAsync(StorageContainerType.Images, name));
            Assert.Null(await storage.GetFileAsync(StorageContainerType.Images, name));
        }

        /// <summary>
        /// Azurite's blob service on 127.0.0.1:10000: the one running, or one started (and installed with npm,
        /// as .ci/run does, when missing) and stopped on Dispose.
        /// </summary>
        private sealed class Azurite : IDisposable
        {
            /// <summary>
            /// Stays null when an already running Azurite was reused.
            /// </summary>
            private Process _process;

            public static Azurite Start()
            {
                var azurite = new Azurite();
                if (IsListening()) return azurite;
                // Asks the shell whether azurite-blob is on the PATH.
                if (Run("sh", "-c \"command -v azurite-blob\"", false).ExitCode != 0)
                {
                    Assert.True(Run("npm", "install -g azurite@3", false).ExitCode == 0, "npm install -g azurite@3 failed");
                }
                var folder = Path.Combine(Path.GetTempPath(), "azurite-tests");
                Directory.CreateDirectory(folder);
                azurite._process = Run("azurite-blob", $"--blobHost 127.0.0.1 --blobPort 10000 --location {folder} --skipApiVersionCheck --loose --silent", true);
                // Polls up to 300 times, 100 ms apart, which is about 30 seconds.
                for (var i = 0; i < 300 && !IsListening(); i++) Thread.Sleep(100);
                Assert.True(IsListening(), "azurite-blob did not open 127.0.0.1:10000");
                return azurite;
            }

            private static Process Run(string file, string arguments, bool background)
            {
                // Both outputs are redirected and drained by empty handlers, so a full pipe cannot
                // block the child process.
                var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true });
                process.OutputDataReceived += (s, e) => { };
                process.ErrorDataReceived += (s, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Install and check commands are waited for. The server itself is left running.
                if (!background) process.WaitForExit();
                return process;
            }

            /// <summary>
            /// Treats a successful TCP connect as the service being up.
            /// </summary>
            private static bool IsListening()
            {
                try
                {
                    using var client = new TcpClient();
                    client.Connect("127.0.0.1", 10000);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }

            public void Dispose()
            {
                // Nothing to stop when a running Azurite was reused.
                if (_process == null) return;
                // Kills the whole process tree that was started.
                _process.Kill(true);
                _process.WaitForExit();
            }
        }
    }
}
