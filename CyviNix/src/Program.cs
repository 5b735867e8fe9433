/*
 * Hands startup to ConfigureService.Configure, then blocks waiting for a console line.
 */
using CyviNix.Service;

namespace CyviNix
{
    internal class Program
    {
        private static void Main(string[] args)
        {
           ConfigureService.Configure();
            System.Console.ReadLine();
        }
    }
}
