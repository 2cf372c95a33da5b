/*
 * Runs one or two external simulation engines for a model file and gathers their output into two
 * files next to it. Main takes engine switches and the model path from the arguments. Without
 * switches, it loads the model to see which engines are enabled. It starts the engines one after
 * another, running the basin engine only if the first did not return non-zero. LaunchEngine polls
 * each engine's own log and progress files while it runs and copies them through the two shared
 * LogFileCloner objects. The process exit code is the last engine's return code, or 1 on a
 * failure.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Windows;
using System.Threading;
using System.Windows.Forms;
using LANNOLOR.MHydro.Data;


namespace LANNOLOR.MHydro.Application
{
    class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Environment.ExitCode = 0;
            // With no arguments there is no model file to run, so usage is printed and the exit
            // code is set to 1.
            if (args.Length == 0)
            {
                Console.WriteLine("Error: No argument specified!");
                Console.WriteLine("Usage: LANNOLOR.MHydro.Application.exe </M1D> </WM> input-file");
                Environment.ExitCode = 1;
                return;
            }

            bool bWM = false;
            bool bM1D = false;
            bool bAnyEngineSpec = false;
            string MHydroFile = string.Empty;
            try
            {
                // A model path given alone leaves bAnyEngineSpec false, which later triggers the
                // lookup in the model file.
                ParseArguments(args, ref bAnyEngineSpec, ref bWM, ref bM1D, ref MHydroFile);
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "Parsing of program arguments failed");
                Environment.ExitCode = 1;
                return;
            }

            //Logfile, the target logfile for the engine log files
            string logfile = Path.ChangeExtension(MHydroFile, ".log");
            //Simulation Progress File is named MHydroFile+"._spi_"
            //the engines' Simulation Progress Files are copied to it during the run
            string spifile = Path.ChangeExtension(MHydroFile, "._spi_");

            // This outer handler reports through a message box. Its failures, such as a target
            // that can't be created, happen when the shared log file is not open.
            try
            {
                // Both targets are shared by every engine run. For input river.mhydro they are
                // river.log and river._spi_ in the same folder.
                LogFileCloner logFileCloner = new LogFileCloner(logfile);
                LogFileCloner spiFileCloner = new LogFileCloner(spifile);
                try
                {

                    try
                    {

                        //if no engine requested in program argument /M1D, /WM
                        //then look up the engine activation in the MHydro file
                        if (!bAnyEngineSpec)
                        {
                            // Overwrites the flags from the model's simulation settings.
                            // Unsupported simulation types throw and reach the catch below, which
                            // writes the message into the log file.
                            LookupEnginesFromMHydroFile(MHydroFile, ref bWM, ref bM1D);
                        }


                        // rc carries each engine's exit code, and a non-zero value skips the
                        // engines that follow.
                        int rc = 0;


                         //Start the M1D core simulation engine
                         if (rc == 0)
                        {
                            if (bM1D)
                            {
                                string m1dFile = "LANNOLOR.Mike1D.Application.exe";
                                logFileCloner.WriteLine("Launching MIKE1D calculation:");
                                // Each engine writes to its own postfixed files, e.g.
                                // river_M1D.log and river_M1D._spi_. LaunchEngine copies these
                                // into the shared targets and then deletes them.
                                string m1dLogFile = AddPostfixToFilename(Path.ChangeExtension(MHydroFile, ".log"), "_M1D");
                                string m1dSpiFile = AddPostfixToFilename(Path.ChangeExtension(MHydroFile, "._spi_"), "_M1D");
                                LaunchEngine(m1dFile, MHydroFile,
                                    m1dLogFile,
                                    m1dSpiFile,
                                    ref rc,
                                    ref logFileCloner, ref spiFileCloner);
                                logFileCloner.WriteLine("End of MIKE1D calculation.");
                            }
                        }



                        //Start the Basin simulation engine
                        if (rc == 0)
                        {
                            if (bWM)
                            {
                                string MBFile = "MIKEBasinApp.exe";
                                logFileCloner.WriteLine("Launching basin calculation:");
                                string lannolorModelMBLogFile = AddPostfixToFilename(Path.ChangeExtension(MHydroFile, ".log"), "_Basin");
                                string lannolorModelMBSpiFile = AddPostfixToFilename(Path.ChangeExtension(MHydroFile, "._spi_"), "_Basin");
                                LaunchEngine(MBFile, MHydroFile,
                                    lannolorModelMBLogFile,
                                    lannolorModelMBSpiFile,
                                    ref rc,
                                    ref logFileCloner, ref spiFileCloner);
                                logFileCloner.WriteLine("End of basin calculation.");
                            }

                        }

                        // When no engine was selected, rc stays 0 and the run counts as
                        // successful.
                        Environment.ExitCode = rc;

                    }
                    catch (Exception error)
                    {
                        // Failures that occur after the targets are open go into the shared log
                        // file, together with exit code 1.
                        logFileCloner.WriteLine("Failure in MIKE Hydro application:");
                        logFileCloner.WriteLine(error.Message);
                        logFileCloner.WriteLine(error.Source);
                        Environment.ExitCode = 1;
                    }
                }
                finally
                {
                    // Closes any source still open after a failed launch, as well as both target
                    // writers.
                    logFileCloner.Dispose();
                    spiFileCloner.Dispose();
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "Opening of log file failed");
                Environment.ExitCode = 1;
                return;
            }
        }

        /// <summary>
        /// ParseArguments
        /// </summary>
        /// <param name="args"></param>
        /// <param name="bAnyEngineSpec"></param>
        /// <param name="bWM"></param>
        /// <param name="bM1D"></param>
        /// <param name="MHydroFile"></param>
        private static void ParseArguments(string[] args, ref bool bAnyEngineSpec, ref bool bWM, ref bool bM1D, ref string MHydroFile)
        {
            // The last argument is always the model path, so switches must come before it.
            // Arguments other than an exact /M1D or /WM are ignored.
            MHydroFile = args[args.Length - 1];

            bAnyEngineSpec = false;

            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "/M1D")
                {
                    bM1D = true;
                    bAnyEngineSpec = true;
                }
                else if (args[i] == "/WM")
                {
                    bWM = true;
                    bAnyEngineSpec = true;
                }
            }
        }

        /// <summary>
        /// LookupEnginesFromMHydroFile
        /// </summary>
        /// <param name="MHydroFile"></param>
        /// <param name="bWM"></param>
        /// <param name="bM1D"></param>
        private static void LookupEnginesFromMHydroFile(string MHydroFile, ref bool bWM, ref bool bM1D)
        {
            RootPfs mhydroRootPfs = new RootPfs();

            //Do not need a UndoMgr
            mhydroRootPfs.UndoMgr.Disable();

            //Load the MHydroFile into the RootPfs
            mhydroRootPfs.Load(MHydroFile);

            // For RR_MB, each engine needs two settings that are both true. For RR only bM1D is
            // set, so bWM keeps the false it had when no switch was given.
            if (mhydroRootPfs.Simulation.Type == EnumSimulationType.RR_MB)
            {
                //The MHydro Simulation is integrated (consist of both Central Simulation Engin and Rainfall Runoff simulation engine)
                bWM = mhydroRootPfs.SimulationBasin.ExecuteEngine_MB && mhydroRootPfs.SimulationBasin.ExecuteEngine_MB_Sim;
                bM1D = mhydroRootPfs.SimulationBasin.ExecuteEngine_RR && mhydroRootPfs.SimulationBasin.ExecuteEngine_RR_Sim;

                //Check for active catchments, M1D not needed if no active catchment
                bool aCatchmentIsActive = false;
                foreach (CatchmentPfs catchment in mhydroRootPfs.CatchmentList)
                {
                    if (catchment.RainfallRunoffModel != EnumRainfallRunoffModelType.NONE)
                    {
                        aCatchmentIsActive = true;
                        break;
                    }
                }
                // An empty catchment list, or one where every catchment has model NONE, turns bM1D
                // off even if its settings enable it.
                if (!aCatchmentIsActive) bM1D = false;
            }
            else if (mhydroRootPfs.Simulation.Type == EnumSimulationType.RR)
            {
                //The MHydro Simulation uses only the M1D engine
                bM1D = true;
            }
            else
            {
                // Only RR_MB and RR are handled, and any other type stops the run.
                throw new Exception(mhydroRootPfs.Simulation.Type.ToString() + " is not supported yet");
            }
        }

        /// <summary>
        /// LaunchEngine
        /// </summary>
        /// <param name="EngineName"></param>
        /// <param name="inputfile"></param>
        /// <param name="logfile"></param>
        /// <param name="spifile"></param>
        /// <param name="rc"></param>
        /// <param name="logFileCloner"></param>
        /// <param name="spiFileCloner"></param>
        private static void LaunchEngine(string EngineName, 
                                            string inputfile,
                                            string logfile,
                                            string spifile,
                                            ref int rc,
                                            ref LogFileCloner logFileCloner,
                                            ref LogFileCloner spiFileCloner)
        {
            // Checked before anything is deleted or started, so a missing model starts no engine.
            if (!File.Exists(inputfile))
            {
                throw new Exception("Can't launch engine." + "\n" + "Input file doesn't exists" + "\n" + inputfile);
            }
            // Old engine files are removed so that the wait in OpenSourceLogFile ends only when
            // this engine creates fresh ones.
            if (File.Exists(logfile))  File.Delete(logfile);
            if (File.Exists(spifile))  File.Delete(spifile);

            ProcessStartInfo info = new ProcessStartInfo();
            info.CreateNoWindow   = true;
            info.UseShellExecute  = false;
            info.FileName         = EngineName;
            info.WindowStyle      = ProcessWindowStyle.Hidden;
            // The path is quoted so that spaces in it keep it as one argument.
            info.Arguments        = "\"" + inputfile + "\"";

            // rc stays -1 until the engine's exit code is read at the end.
            rc = -1;
            int delayBetweenClones  = 100;  //msec wait between each cloning of the progress files
            
            using (Process process = Process.Start(info))
            {
                // Each open waits up to about 30 s for the engine to create its file. If the file
                // never appears, the exception leaves this method and the run ends with exit code
                // 1.
                spiFileCloner.OpenSourceLogFile(spifile);
                logFileCloner.OpenSourceLogFile(logfile);

                // Copying every 100 ms while the engine runs lets readers of the shared targets
                // follow progress during the run.
                while (!process.HasExited)
                {
                    //Frequently (based on delayBetweenClones) clone log file contents from spiFile (Simulation Progress File) and logfile
                    spiFileCloner.CloneSourceLogFileToEndOfStream();
                    logFileCloner.CloneSourceLogFileToEndOfStream();
                    Thread.Sleep(delayBetweenClones);
                }
                //Make it sure that the logfile contents have been received
                logFileCloner.CloneSourceLogFileToEndOfStream();

                // Each source reader is closed before the deletions below, because its open
                // handle, shared without delete access, would block deleting the file.
                logFileCloner.CloseSourceLogFile();
                //Clone the rest of the spiFile
                spiFileCloner.CloneSourceLogFileToEndOfStream();
                spiFileCloner.CloseSourceLogFile();

                //Delete the progress files
                try
                {
                    // Failures to delete are ignored, so leftover engine files never change the
                    // return code.
                    if (File.Exists(logfile))  File.Delete(logfile);
                    if (File.Exists(spifile))  File.Delete(spifile);
                }
                catch
                {
                }
                rc = process.ExitCode;
            }
        }

        /// <summary>
        /// Inserts postFix before the extension, so ("river.log", "_Basin") gives "river_Basin.log"
        /// and ("river._spi_", "_M1D") gives "river_M1D._spi_".
        /// </summary>
        public static string AddPostfixToFilename(string filepath, string postFix)
        {
            string file = Path.GetFileNameWithoutExtension(filepath);
            string dir = Path.GetDirectoryName(filepath);
            string ext = Path.GetExtension(filepath);

            return Path.Combine(dir, file + postFix + ext);
        }
    }
}
