// Stand-in for MIKE's simulation engines LANNOLOR.Mike1D.Application.exe and MIKEBasinApp.exe,
// outside programs that can't be had here. One source, built under both names: the name it runs
// under picks the engine. It simulates nothing; it writes the log and the simulation progress file
// that the launcher waits for and clones, from what it reads of its input file.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace EngineStandIn
{
    class Program
    {
        static int Main(string[] args)
        {
            string engine = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            string postfix = engine == "MIKEBasinApp" ? "_Basin" : "_M1D";
            string input = args[0];
            string stem = Path.Combine(Path.GetDirectoryName(input), Path.GetFileNameWithoutExtension(input) + postfix);

            using (StreamWriter log = new StreamWriter(stem + ".log") { AutoFlush = true })
            using (StreamWriter spi = new StreamWriter(stem + "._spi_") { AutoFlush = true })
            {
                string[] lines = File.ReadAllLines(input);
                log.WriteLine(engine + " stand-in: read " + lines.Length + " lines from " + input);
                if (lines.Length == 0)
                {
                    log.WriteLine("Error: the input file is empty");
                    return 1;
                }
                for (int step = 1; step <= 5; step++)
                {
                    Thread.Sleep(200);
                    spi.WriteLine(engine + " progress: " + step * 20 + "%");
                }
                log.WriteLine(engine + " stand-in: simulation done");
            }
            return 0;
        }
    }
}
