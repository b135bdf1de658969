// Stand-in for the app's servers, run on its own: dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 [--seed file]
namespace Backend;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var url = "http://127.0.0.1:5080";
        string seed = null;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
            else if (args[i].StartsWith("--urls=")) url = args[i].Substring(7);
            else if (args[i] == "--seed" && i + 1 < args.Length) seed = args[++i];
            else if (args[i].StartsWith("http")) url = args[i];
        }
        var app = await BackendHost.StartAsync(url, seed, inProcess: false);
        Console.WriteLine($"Backend listening on {BackendHost.Address(app)} (API base {BackendHost.Address(app)}/api)");
        await app.WaitForShutdownAsync();
    }
}
