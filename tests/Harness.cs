// Runs the example as a user would: a relay (in this process) and client processes fed typed commands,
// whose `show` displays the tests read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(MaxParallelThreads = 2)]

public sealed class Room : IDisposable
{
    readonly Relay relay = new Relay(0);
    readonly List<Client> clients = new List<Client>();
    public readonly string Dir = Directory.CreateTempSubdirectory("room").FullName;

    public Room() => relay.Start();

    // Starts a client and waits until its own player node has started.
    public Client Join()
    {
        var c = new Client(relay.Port, Dir);
        clients.Add(c);
        c.WaitLog(" joins!!!!!");
        return c;
    }

    public void Dispose()
    {
        foreach (var c in clients) c.Dispose();
        relay.Stop();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

public sealed class Client : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new List<string>();

    public Client(int port, string dir)
    {
        var exe = Path.Combine(AppContext.BaseDirectory, "Example.dll");
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{exe}\" {port}")
        { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir });
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.BeginOutputReadLine();
    }

    public string Log { get { lock (lines) return string.Join("\n", lines); } }

    public void Do(params string[] commands)
    {
        foreach (var c in commands) process.StandardInput.WriteLine(c);
    }

    public void WaitLog(string text, int seconds = 15)
    {
        for (var sw = Stopwatch.StartNew(); !Log.Contains(text); Thread.Sleep(50))
            if (sw.Elapsed.TotalSeconds > seconds) Assert.Fail($"no '{text}' in log:\n{Log[^Math.Min(Log.Length, 2000)..]}");
    }

    public string Show()
    {
        int from;
        lock (lines) from = lines.Count;
        Do("show");
        for (var sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < 15; Thread.Sleep(20))
            lock (lines)
            {
                int end = lines.FindIndex(from, l => l == "end show");
                if (end >= 0) return string.Join("\n", lines.Skip(from).Take(end - from));
            }
        throw new TimeoutException("show did not answer");
    }

    // The display lines of the active object NAME and its children, or null.
    public string Line(string name) => Block(Show(), name);

    public static string Block(string display, string name)
    {
        var lines = display.Split('\n');
        int i = Array.FindIndex(lines, l => l.TrimStart().StartsWith(name + " x="));
        if (i < 0) return null;
        int indent = lines[i].Length - lines[i].TrimStart().Length;
        return string.Join("\n", lines.Skip(i).TakeWhile((l, k) => k == 0 || l.Length - l.TrimStart().Length > indent));
    }

    // Polls the whole display until it satisfies the condition, and returns it.
    public string Wait(Func<string, bool> condition, int seconds = 10)
    {
        string display = null;
        for (var sw = Stopwatch.StartNew(); sw.Elapsed.TotalSeconds < seconds; Thread.Sleep(100))
            if (condition(display = Show())) return display;
        Assert.Fail($"condition not met; last display:\n{display}");
        return null;
    }

    // Polls the display until NAME's lines satisfy the condition, and returns them.
    public string Until(string name, Func<string, bool> condition, int seconds = 10) =>
        Block(Wait(d => condition(Block(d, name)), seconds), name);

    public string Until(string name, string contains, int seconds = 10) => Until(name, l => l != null && l.Contains(contains), seconds);

    public void Gone(string name) => Until(name, l => l == null);

    // The value KEY= on the first line of BLOCK that starts with NAME (or on its own first line).
    public static float Num(string block, string key, string name = null) =>
        float.Parse(Regex.Match(name == null ? block.Split('\n')[0] : Sub(block, name),
            Regex.Escape(key) + @"=(-?[\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

    public static string Sub(string block, string name) => block.Split('\n').First(l => l.TrimStart().StartsWith(name + " x="));

    public void Dispose()
    {
        try
        {
            Do("quit");
            if (!process.WaitForExit(3000)) process.Kill();
        }
        catch (Exception) { }
    }
}
