// Example host that does NX's part and no more: started from the install's startup folder, which
// becomes its application base as under NX, it calls the library's Startup() and prints the result.
using System;

namespace NXHost
{
    public class Program
    {
        public static void Main()
        {
            Console.WriteLine("Startup returned " + startupFace.Program.Startup());
        }
    }
}
