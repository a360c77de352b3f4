// Stand-in for the add-in's mould module StartupUG.dll, which cannot be had here. It holds only
// the entry method that startupFace calls, reports the folder it was started in and says it started.
using System;

namespace StartupUG
{
    public class Program
    {
        public static Boolean StartupPP()
        {
            Console.WriteLine("StartupUG started in " + Environment.CurrentDirectory);
            return true;
        }
    }
}
