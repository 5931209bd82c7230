// Stand-in for the ZentaNia game's dedicated server (ZentaNia.exe) and SelvoTia client
// (SelvoTia.exe, SelvoTia-Win32-Debug.exe), which the launcher starts. It is not the game:
// it prints the command line that it was given and keeps running until it is killed.
using System.Threading;

namespace ZentaNia
{
    class Program
    {
        static void Main(string[] args)
        {
            System.Console.WriteLine("{0}", string.Join(" ", args));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
