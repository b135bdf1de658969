// Stand-in for the phone: `dotnet run --project stubs/Phone [-- --server URL] [--device DIR] [--lang fr|nl|de]`, then one command a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Phone
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string Option(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();

            if (Environment.GetEnvironmentVariable("PHONE_DEBUG") == "1")
            {
                System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener(true));
            }

            var lang = Option("--lang");
            if (lang != null)
            {
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(lang);
            }

            var server = Option("--server");
            if (server == null)
            {
                var backend = await Backend.BackendHost.StartAsync();
                server = Backend.BackendHost.Address(backend);
            }
            Console.WriteLine("backend: " + server);

            var device = Option("--device") ?? Path.Combine(Path.GetTempPath(), "delegate-phone");
            var phone = new Handset(device, server);
            Console.Write(phone.Start());

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (line == "quit") break;
                Console.WriteLine("$ " + line);
                Console.Write(line == "restart" ? phone.Start() : phone.Do(line));
            }
        }
    }
}
