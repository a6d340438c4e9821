using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace WorkingHours.Tests;

/// <summary>
/// The stand-in servers (stubs/Servers, built with the solution) started for a test on a free port,
/// in a data folder of their own; the device's host table points the services' hosts at them
/// until disposed.
/// </summary>
sealed class StubServers : IDisposable
{
    readonly Process process;

    public StubServers()
    {
        DataDir = Directory.CreateTempSubdirectory("servers-").FullName;
        int port = FreePort();
        var dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "WorkingHours.Tests"), Path.Combine("stubs", "Servers")), "Servers.dll");
        process = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { dll, port.ToString(), DataDir }, RedirectStandardOutput = true })!;
        var hosts = process.StandardOutput.ReadLine()!;
        // The request log that follows is read and dropped, so the server never waits on a full pipe.
        _ = process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        Environment.SetEnvironmentVariable("DEVICE_HOSTS", hosts["DEVICE_HOSTS=".Length..]);
        var end = DateTime.UtcNow.AddSeconds(30);
        while (!Listening(port))
        {
            if (DateTime.UtcNow > end || process.HasExited)
            {
                Dispose();
                throw new InvalidOperationException("the stand-in servers did not start: " + dll);
            }
            Thread.Sleep(100);
        }
    }

    public string DataDir { get; }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    static bool Listening(int port)
    {
        try
        {
            using var client = new TcpClient("127.0.0.1", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("DEVICE_HOSTS", null);
        process.Kill(true);
        process.WaitForExit();
    }
}
