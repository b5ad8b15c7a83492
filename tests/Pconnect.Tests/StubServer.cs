/*
 * Starts the PconServerStub process on a free loopback port with fixed seller and login values,
 * and waits until its log endpoint answers before the constructor returns. Tests use Http to call
 * the server, Log to read its log, and Dispose to kill it.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Pconnect.Tests;

/// <summary>
/// Runs the stand-in relay and marketplace server (stubs/PconServerStub) on a free loopback port.
/// </summary>
public sealed class StubServer : IDisposable
{
    public const string Seller = "TEAM-E2E";
    public const string Email = "lab+e2e@example.test";
    public const string Password = "secret-pw";

    private readonly Process _process;
    public string Url { get; }
    public HttpClient Http { get; }

    public StubServer()
    {
        // Port 0 lets the OS choose a free port, which is read back and released so the child
        // process can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";
        // The DLL path is relative, so the working directory is set to the test output folder.
        _process = Process.Start(new ProcessStartInfo("dotnet",
            $"PconServerStub.dll --urls {Url} --seller {Seller} --email {Email} --password {Password}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        Http = new HttpClient { BaseAddress = new Uri(Url) };
        // Polls up to 100 times at 200 ms, about 20 seconds; Wait wraps a failed request in
        // AggregateException.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                Http.GetStringAsync("log").Wait();
                return;
            }
            catch (AggregateException) { Thread.Sleep(200); }
        }
        throw new InvalidOperationException("stub server did not start");
    }

    public string Log() => Http.GetStringAsync("log").Result;

    public void Dispose()
    {
        // Passing true also kills the child processes.
        _process.Kill(true);
        _process.Dispose();
    }
}
