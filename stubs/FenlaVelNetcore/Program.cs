// Stand-in for the desktop client FenlaVelNetcore.exe, which is not part of this project:
// it only logs its start (arguments and working folder) to FenlaVelNetcore.log and exits.
using System;
using System.IO;

namespace FenlaVelNetcore
{
    static class Program
    {
        static void Main(string[] args)
        {
            File.AppendAllText("FenlaVelNetcore.log", string.Join(" ", args) + "|" + Environment.CurrentDirectory + Environment.NewLine);
        }
    }
}
