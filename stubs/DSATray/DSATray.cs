// Stand-in for DSATray.exe, the DSA tray program: says it started, with its arguments, and ends.
using System;
using System.Diagnostics;

static class DSATray
{
    static int Main(string[] args)
    {
        Console.WriteLine($"DSATray: started (pid {Process.GetCurrentProcess().Id}) from {AppDomain.CurrentDomain.BaseDirectory} with arguments: {string.Join(" ", args)}");
        return 0;
    }
}
