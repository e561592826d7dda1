// Stand-in for RTE's Ecowatt API, run until killed: EcowattApi.exe <prefix> <secretKey> <signalsFile>
using System;
using System.IO;
using System.Threading;

namespace EcowattApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (new EcowattApiServer(args[0], args[1], File.ReadAllText(args[2]), TimeSpan.FromHours(1)))
            {
                Console.WriteLine("Ecowatt API stand-in listening on {0}", args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
