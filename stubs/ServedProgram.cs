// Stand-in for the program that pelroNix updates and starts (StartFileName in ini.conf): it records
// each start as a line in started.log in its working directory, the install folder that pelroNix
// starts it from, so that a run sees what StartProgress launched.
using System;
using System.IO;

class ServedProgram
{
    static void Main()
    {
        File.AppendAllText("started.log", "started " + DateTime.Now.ToString("s") + "\n");
    }
}
