// Stand-in for the DCA program that openicip starts: says it started, with its arguments, and ends.
using System;
using System.Diagnostics;

static class Dca
{
    static int Main(string[] args)
    {
        Console.WriteLine($"DCA: started (pid {Process.GetCurrentProcess().Id}) from {AppDomain.CurrentDomain.BaseDirectory} with arguments: {string.Join(" ", args)}");
        return 0;
    }
}
