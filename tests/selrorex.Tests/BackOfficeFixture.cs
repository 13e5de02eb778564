// Starts the back-office stand-in (stubs/BackOffice, built before the tests through a ProjectReference
// with ReferenceOutputAssembly=false) on a free 127.0.0.1 port and points the app at it through
// SELROREX_API_URL / SELROREX_API_URL_TEST. Settings reads them once, when it is first touched, so every
// test that talks to the back office belongs to the BackOffice collection and touches Settings only
// after this fixture exists.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace selrorex.Tests;

[CollectionDefinition(Name)]
public class BackOfficeCollection : ICollectionFixture<BackOfficeFixture>
{
    public const string Name = "BackOffice";
}

public sealed class BackOfficeFixture : IDisposable
{
    Process process;
    readonly string dll;
    public string Url { get; }
    public string DataDir { get; }

    public BackOfficeFixture()
    {
        Current = this;
        dll = FindDll();
        DataDir = Directory.CreateTempSubdirectory("selrorex-backoffice-").FullName;
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        Environment.SetEnvironmentVariable("SELROREX_API_URL", Url);
        Environment.SetEnvironmentVariable("SELROREX_API_URL_TEST", Url);
        // The phone's own data (LocalApplicationData follows XDG_DATA_HOME) stays in the same temp folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(DataDir, "phone")).FullName);
        Start();
    }

    /// <summary>The fixture of the running tests; PhoneSession restarts it for each app start.</summary>
    public static BackOfficeFixture Current { get; private set; }

    /// <summary>A fresh server on the same address: seed data again, no uploads, no tokens.</summary>
    public void Restart()
    {
        Stop();
        foreach (var dir in Directory.GetDirectories(DataDir).Where(d => Path.GetFileName(d) != "phone")) Directory.Delete(dir, recursive: true);
        foreach (var file in Directory.GetFiles(DataDir)) File.Delete(file);
        Start();
    }

    void Start()
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = DataDir, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { dll, "--urls", Url, "--data", DataDir }) start.ArgumentList.Add(arg);
        process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { }; // drained so the server never blocks on a full pipe
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        using var http = new HttpClient();
        for (var i = 0; ; i++)
        {
            if (process.HasExited) throw new InvalidOperationException($"BackOffice exited with code {process.ExitCode}");
            try { http.PostAsync(Url + "/api/MOBILE_CHECK_CONNECTION", null).GetAwaiter().GetResult(); break; } // any answer (401) will do
            catch (HttpRequestException) when (i < 300) { Thread.Sleep(100); }
        }
    }

    static string FindDll()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var bin = Path.Combine(dir.FullName, "stubs", "BackOffice", "bin");
            if (Directory.Exists(bin))
                return Directory.GetFiles(bin, "BackOffice.dll", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
        }
        throw new FileNotFoundException("No stubs/BackOffice/bin/**/BackOffice.dll above " + AppContext.BaseDirectory);
    }

    /// <summary>The server goes away, as on a lost network; the next app start brings it back.</summary>
    public void Stop()
    {
        if (process == null) return;
        if (!process.HasExited) process.Kill(entireProcessTree: true);
        process.WaitForExit();
        process.Dispose();
        process = null;
    }

    public void Dispose()
    {
        Stop();
        Directory.Delete(DataDir, recursive: true);
    }
}
