/*
 * Runs Dock.dll as a child process against a temporary text desktop file named by the
 * USER32_DESKTOP variable, then checks how the program rewrote the window lines in it. Run writes
 * the file, starts the process, waits for one rewrite (and a second after appending a window),
 * then kills the process and returns the file's final lines. Each test passes panel arguments and
 * asserts on the exact resulting lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class DockTests {
    const string Mon = "monitor 0 0 2194 1080 0 0 2194 1040";

    // Starts Dock.dll on a desktop file, waits for a scan (and another after adding a window), stops it
    // and returns the file.
    static string[] Run(string args, string[] desktop, string? added = null) {
        var f = Path.GetTempFileName();
        File.WriteAllLines(f, desktop);
        var psi = new ProcessStartInfo("dotnet", "Dock.dll " + args) { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
        psi.Environment["USER32_DESKTOP"] = f;
        using var p = Process.Start(psi)!;
        Scan(f);
        if (added != null) {
            File.AppendAllLines(f, new[] { added });
            Scan(f);
        }
        // The process is killed and awaited before the file is read and deleted, so the lines
        // returned are its last write.
        p.Kill();
        p.WaitForExit();
        var d = File.ReadAllLines(f);
        File.Delete(f);
        return d;
    }

    static void Scan(string f) {
        var t = File.GetLastWriteTimeUtc(f);
        // Polls every 50 ms up to 400 times (about 20 seconds) until the write time changes; on
        // timeout it returns quietly and the assertion fails instead.
        for (int n = 0; n < 400 && File.GetLastWriteTimeUtc(f) == t; n++) Thread.Sleep(50);
    }

    [Fact]
    public void RightPanelPullsRightEdgeBack() {
        var d = Run("1953 241 right", new[] { Mon, "window 1 100 1 0 0 100 50 2100 600" });
        Assert.Contains("window 1 100 1 0 0 100 50 1953 600", d);
    }

    [Fact]
    public void LeftPanelPushesLeftEdgeOut() {
        var d = Run("0 241 left", new[] { Mon, "window 1 100 1 0 0 100 50 1800 600" });
        Assert.Contains("window 1 100 1 0 0 241 50 1800 600", d);
    }

    [Fact]
    public void MaximizedIsRestoredAndFittedToWorkArea() {
        var max = new[] { Mon, "window 1 100 1 0 1 -8 -8 2202 1088" };
        Assert.Contains("window 1 100 1 0 0 0 0 1953 1040", Run("1953 241 right", max));
        Assert.Contains("window 1 100 1 0 0 241 0 2194 1040", Run("0 241 left", max));
    }

    [Fact]
    public void WindowsLeftAlone() {
        var d = new[] {
            Mon, "monitor 2194 0 4114 1080 2194 0 4114 1040",
            "window 1 100 0 0 0 100 0 2100 500",
            "window 2 100 1 2097152 0 100 0 2100 500",
            "window 3 100 1 0 1 2194 0 4114 1080",
            "window 4 100 1 0 0 100 0 2100 40",
            "window 5 100 1 0 0 100 0 1900 500",
            "window 6 100 1 0 0 1800 0 2100 500",
        };
        // Equal compares every line, so each window here must come back unchanged.
        Assert.Equal(d, Run("1953 241 right", d));
    }

    [Fact]
    public void FewArgumentsUseDefaultPanel() {
        // A lone argument gives the same result as "1953 241 right": 2100 becomes 1953.
        var d = Run("1000", new[] { Mon, "window 1 100 1 0 0 100 50 2100 600" });
        Assert.Contains("window 1 100 1 0 0 100 50 1953 600", d);
    }

    [Fact]
    public void WindowOpenedLaterIsFitted() {
        // The window is appended only after the first scan, so it is fitted on a later scan.
        var d = Run("1953 241 right", new[] { Mon }, "window 7 100 1 0 0 100 50 2100 600");
        Assert.Contains("window 7 100 1 0 0 100 50 1953 600", d);
    }
}
