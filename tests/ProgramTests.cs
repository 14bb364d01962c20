/*
 * Runs the built MBSTR.exe under Mono with the given arguments and returns the Output.txt it
 * writes. Each test that needs a server starts the Python Modbus script, waits until port 502
 * accepts a connection, runs its steps and then kills the script. A WR run followed by an RD run
 * against the same server reads back the registers the write left.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Runs MBSTR.exe as a user does, under Mono in a fresh folder, against the stand-in server.
public class ProgramTests {
    /// <summary>
    /// Goes four folders up from the test binaries, so the src/ and stubs/ paths below resolve from
    /// there.
    /// </summary>
    static readonly string Root = Path.GetFullPath("../../../../", AppContext.BaseDirectory);

    static string Run(params string[] args) {
        // A new folder per run, so an Output.txt left by an earlier run is never read.
        string dir = Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("mono") { WorkingDirectory = dir };
        start.Environment["MONO_IOMAP"] = "all";
        start.ArgumentList.Add(Root + "src/bin/Debug/net48/MBSTR.exe");
        foreach (string arg in args) start.ArgumentList.Add(arg);
        // The file is read only after the program has exited and finished writing it.
        Process.Start(start).WaitForExit();
        return File.ReadAllText(Path.Combine(dir, "Output.txt"));
    }

    static void WithServer(Action jobs) {
        var server = Process.Start(Root + "stubs/modbus-server.py");
        try {
            for (int i = 0; ; i++) {
                // Connection attempts 0 to 99 are caught and retried after 100 ms. Failure number
                // 101 is thrown, so the wait lasts about ten seconds.
                try { new TcpClient("127.0.0.1", 502).Dispose(); break; }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }
            jobs();
        } finally {
            // This runs even when an assertion fails, so port 502 is free for the next test.
            server.Kill();
            server.WaitForExit();
        }
    }

    [Fact]
    public void WriteThenReadGivesTheJoinedWords() => WithServer(() => {
        Assert.Equal("rxNull          \n", Run("WR", "Hello", "world"));
        Assert.Equal("Hello world     \n", Run("RD"));
    });

    [Fact]
    public void WriteKeepsTheFirstSixteenCharacters() => WithServer(() => {
        // The joined text "abcdefghij klmnopqrst uv" has 24 characters, and only the first 16 come
        // back.
        Run("WR", "abcdefghij", "klmnopqrst", "uv");
        Assert.Equal("abcdefghij klmno\n", Run("RD"));
    });

    [Fact]
    public void UsageErrorsGiveTheirMessages() => WithServer(() => {
        Assert.Equal("Please enter an argument.\n", Run());
        Assert.Equal("First argument must be RD or WR.\n", Run("XX"));
        Assert.Equal("Second argument (string) is null.\n", Run("WR"));
    });

    /// <summary>
    /// No server is started, so nothing listens on port 502.
    /// </summary>
    [Fact]
    public void ReadWithNoServerFails() =>
        Assert.Equal("Server is not responding.\n", Run("RD"));
}
