/*
 * Keeps other windows off a vertical strip (the dock) on one monitor. Main takes the strip's left
 * edge, width and side from the arguments or defaults. InitScreen then replaces the edge and width
 * with the rectangle of the first "nw" process window it finds, and records that monitor and its
 * work area. ScanAll runs once and then every two seconds, passing every top-level window to
 * AdjustWindow, which shrinks or shifts qualifying windows so they end at or start after the
 * strip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

class Program {
    [StructLayout(LayoutKind.Sequential)] struct RECT { public int L,T,R,B; }
    [StructLayout(LayoutKind.Sequential)] struct POINT { public int X, Y; }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct MONITORINFO {
        public int cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags;
    }
    delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

    /// <summary>
    /// The strip's left screen coordinate and width. On the right side, windows are cut to end at
    /// dockX; otherwise they start at dockX + dockW.
    /// </summary>
    static int dockX, dockW;
    static string dockSide;
    static RECT workRect;
    static IntPtr dockMonitor = IntPtr.Zero;
    /// <summary>
    /// Process ids whose windows are never moved; it gains the dock process's id once that process
    /// is found.
    /// </summary>
    static HashSet<int> skipPids = new HashSet<int>();

    [DllImport("user32.dll")] static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);
    [DllImport("user32.dll")] static extern bool GetWindowRect(IntPtr h, out RECT r);
    [DllImport("user32.dll")] static extern bool SetWindowPos(IntPtr h, IntPtr a, int x, int y, int w, int h2, uint f);
    [DllImport("user32.dll")] static extern bool IsWindowVisible(IntPtr h);
    [DllImport("user32.dll")] static extern int GetWindowLong(IntPtr h, int n);
    [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr h, out uint p);
    [DllImport("user32.dll")] static extern bool ShowWindow(IntPtr h, int n);
    [DllImport("user32.dll")] static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);
    [DllImport("user32.dll")] static extern IntPtr MonitorFromPoint(POINT pt, uint flags);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);
    [DllImport("user32.dll")] static extern bool IsZoomed(IntPtr hwnd);

    static void InitScreen() {
        // skip the widget's own window
        foreach (var pr in Process.GetProcessesByName("nw")) {
            if (pr.MainWindowHandle != IntPtr.Zero) {
                RECT wr;
                if (GetWindowRect(pr.MainWindowHandle, out wr)) {
                    dockX = wr.L;
                    dockW = wr.R - wr.L;
                    skipPids.Add(pr.Id);
                    break;
                }
            }
        }
        // If no "nw" window was found, dockX and dockW keep their Main values, so the probe point
        // sits mid-strip, e.g. 1953 + 241/2 = 2073, at a fixed height of 100.
        var pt = new POINT { X = dockX + dockW / 2, Y = 100 };
        dockMonitor = MonitorFromPoint(pt, 2);
        var mi = new MONITORINFO();
        mi.cbSize = Marshal.SizeOf(mi);
        GetMonitorInfo(dockMonitor, ref mi);
        workRect = mi.rcWork;
    }

    /// <summary>
    /// Drops hidden, style-flagged, dock-owned, off-monitor and tiny windows before moving
    /// anything; any exception is swallowed so one window cannot abort the enumeration.
    /// </summary>
    static void AdjustWindow(IntPtr hwnd) {
        try {
            if (!IsWindowVisible(hwnd)) return;
            int style = GetWindowLong(hwnd, -16);
            if ((style & 0x00200000) != 0) return;
            uint pid;
            GetWindowThreadProcessId(hwnd, out pid);
            if (skipPids.Contains((int)pid)) return;

            IntPtr mon = MonitorFromWindow(hwnd, 2);
            if (mon != dockMonitor) return;

            RECT r;
            if (!GetWindowRect(hwnd, out r)) return;
            // Windows under 50 pixels in either dimension are ignored.
            if (r.R - r.L < 50 || r.B - r.T < 50) return;

            // only move if overlaps dock zone
            bool overlaps = dockSide == "right" ? (r.R > dockX) : (r.L < dockX + dockW);
            if (!overlaps) return;

            // restore maximized windows
            bool wasMax = IsZoomed(hwnd);
            // Restoring takes the window out of the maximized state before resizing, and the pause
            // gives the restore time to happen before SetWindowPos.
            if (wasMax) {
                ShowWindow(hwnd, 9); // SW_RESTORE
                Thread.Sleep(50);
            }

            if (dockSide == "right") {
                int x, y, w, h;
                // Maximized windows take the work area's left edge, top and height, while others
                // keep their own. E.g. a work area starting at 0 with dockX 1953 gives width 1953.
                x = wasMax ? workRect.L : r.L;
                y = wasMax ? workRect.T : r.T;
                w = dockX - x;
                h = wasMax ? (workRect.B - workRect.T) : (r.B - r.T);
                // Widths of 200 or less are skipped, so a window starting close to the strip is
                // left as it is.
                if (w > 200) SetWindowPos(hwnd, IntPtr.Zero, x, y, w, h, flags);
            } else {
                int x, y, w, h;
                // The left edge is pinned just past the strip and the right edge is kept, so the
                // width shrinks by as far as the window reached in.
                x = dockX + dockW;
                y = wasMax ? workRect.T : r.T;
                w = wasMax ? (workRect.R - x) : (r.R - x);
                h = wasMax ? (workRect.B - workRect.T) : (r.B - r.T);
                if (w > 200) SetWindowPos(hwnd, IntPtr.Zero, x, y, w, h, flags);
            }
        } catch {}
    }

    static void ScanAll() {
        // Returning true keeps the enumeration going through every top-level window.
        EnumWindows((hwnd, lParam) => {
            AdjustWindow(hwnd);
            return true;
        }, IntPtr.Zero);
    }

    /// <summary>
    /// Passed to every SetWindowPos call, so the move never changes Z-order or focus.
    /// </summary>
    static uint flags = 0x0034;

    static void Main(string[] args) {
        // The arguments are strip x, strip width and side, and int.Parse throws on non-numeric
        // input. Any side other than "right" takes the left-side path.
        if (args.Length >= 3) {
            dockX = int.Parse(args[0]);
            dockW = int.Parse(args[1]);
            dockSide = args[2];
        } else {
            dockX = 1953;
            dockW = 241;
            dockSide = "right";
        }
        InitScreen();
        ScanAll();
        // Rescans every two seconds with no exit, and the dock geometry is never re-read after
        // startup.
        while (true) {
            Thread.Sleep(2000);
            ScanAll();
        }
    }
}
