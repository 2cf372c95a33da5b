using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace LANNOLOR.MHydro.Application.Tests
{
    /// <summary>
    /// Runs the built launcher under Mono as a process, in a temporary folder, with the engine stand-ins on PATH.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        // tests/<project>/bin/<Configuration>/<framework>/
        static readonly DirectoryInfo TestBin = new DirectoryInfo(AppContext.BaseDirectory);
        /// <summary>
        /// TestBin is the framework folder, so its parent is the configuration folder, for example
        /// "Debug".
        /// </summary>
        static readonly string Configuration = TestBin.Parent.Name;
        /// <summary>
        /// Five steps up go framework, configuration, bin, the test project, tests, and end at the
        /// repository root.
        /// </summary>
        static readonly string Root = TestBin.Parent.Parent.Parent.Parent.Parent.FullName;
        /// <summary>
        /// This assumes the launcher was built for net48 in the same configuration as the tests.
        /// </summary>
        static readonly string Launcher = Path.Combine(Root, "src", "LANNOLOR.MHydro.Application", "bin", Configuration, "net48", "LANNOLOR.MHydro.Application.exe");
        static readonly string StandIns = Path.Combine(Root, "stubs", "bin", Configuration, "net48");

        /// <summary>
        /// Each instance gets its own folder with the prefix "mhydro", so the tests don't see each
        /// other's files.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("mhydro").FullName;

        /// <summary>
        /// The recursive delete also removes the files the launcher and the engines wrote.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        (int ExitCode, string Output, string Log) Run(string arguments)
        {
            // The launcher path is quoted so that a space in it stays part of one argument. The
            // arguments are appended as given, so Run("") passes none.
            var info = new ProcessStartInfo("mono", "\"" + Launcher + "\" " + arguments)
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
            };
            info.Environment["PATH"] = StandIns + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using var process = Process.Start(info);
            // Standard output is read to the end before WaitForExit, so a full output pipe cannot
            // block the child process.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            string log = Path.Combine(folder, "model.log");
            // Log is null when the launcher wrote no model.log.
            return (process.ExitCode, output, File.Exists(log) ? File.ReadAllText(log) : null);
        }

        void WriteSetUp(string type, params string[] catchmentSections)
        {
            // The catchment sections go inside [MH_Catchment], which is nested in
            // [CatchmentGroupPfs]. All four engine flags are set to true, and the simulation type
            // is written quoted.
            File.WriteAllText(Path.Combine(folder, "model.mhydro"), $@"[MIKEHYDRO]
   [MH_SimSpec]
      SimulationType = '{type}'
      [MH_SimSpec_Modules_MB]
         ExecuteEngine_RR = true
         ExecuteEngine_MB = true
         ExecuteEngine_RR_Sim = true
         ExecuteEngine_MB_Sim = true
      EndSect  // MH_SimSpec_Modules_MB
   EndSect  // MH_SimSpec
   [CatchmentGroupPfs]
      [MH_Catchment]
{string.Join(Environment.NewLine, catchmentSections)}
      EndSect  // MH_Catchment
   EndSect  // CatchmentGroupPfs
EndSect  // MIKEHYDRO
");
        }

        /// <summary>
        /// Lines are joined with "\n", and inner goes before EndSect so nested sections end up
        /// inside the catchment. Area is a key the data model doesn't hold, so it is skipped.
        /// </summary>
        static string Catchment(string model, string inner = "") =>
            $"[Catchment]\n Area = 12.5\n RainfallRunoffModel = '{model}'\n{inner}EndSect  // Catchment";

        [Fact]
        public void NoArgumentPrintsTheUsageAndFails()
        {
            var run = Run("");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Error: No argument specified!", run.Output);
            Assert.Contains("Usage: LANNOLOR.MHydro.Application.exe </M1D> </WM> input-file", run.Output);
        }

        [Fact]
        public void BothEnginesRunInTurnAndTheirFilesAreCloned()
        {
            WriteSetUp("RR_MB", Catchment("NAM"));
            var run = Run("/M1D /WM model.mhydro");

            Assert.Equal(0, run.ExitCode);
            Assert.Matches("^Launching MIKE1D calculation:\nLANNOLOR.Mike1D.Application stand-in: read .* from model.mhydro\n.*\nEnd of MIKE1D calculation.\n"
                + "Launching basin calculation:\nMIKEBasinApp stand-in: read .* from model.mhydro\n.*\nEnd of basin calculation.\n$", run.Log);
            // (?s) lets .* cross line breaks, so both engines' 100% lines must appear in this
            // order in the merged progress file.
            Assert.Matches("(?s)LANNOLOR.Mike1D.Application progress: 100%.*MIKEBasinApp progress: 100%",
                File.ReadAllText(Path.Combine(folder, "model._spi_")));
            // No engine file such as model_M1D.log may be left behind. With ordinal order,
            // "model._spi_" comes before "model.log" because '_' sorts below 'l'.
            Assert.Equal(new[] { "model._spi_", "model.log", "model.mhydro" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
        }

        [Fact]
        public void EnginesArePickedFromTheSetUpFile()
        {
            // Without engine flags, the set-up file picks the engines; RR_MB with one NAM
            // catchment among NONE ones expects both.
            WriteSetUp("RR_MB", Catchment("NONE"), Catchment("NAM"));
            var run = Run("model.mhydro");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Launching MIKE1D calculation:", run.Log);
            Assert.Contains("Launching basin calculation:", run.Log);

            // a model in a section inside a catchment is not a catchment's own
            WriteSetUp("RR_MB", Catchment("NONE", "[NAM]\n RainfallRunoffModel = 'NAM'\nEndSect  // NAM\n"));
            // The nested [NAM] key has Catchment as its parent section, so the data model ignores
            // it and the only catchment stays NONE.
            run = Run("model.mhydro");
            Assert.Equal(0, run.ExitCode);
            Assert.DoesNotContain("MIKE1D", run.Log);
            Assert.Contains("Launching basin calculation:", run.Log);

            WriteSetUp("RR", Catchment("NONE"));
            run = Run("model.mhydro");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Launching MIKE1D calculation:", run.Log);
            Assert.DoesNotContain("basin", run.Log);

            // Enum.Parse accepts "7" as a number, so loading succeeds and the test expects the
            // launcher itself to reject the value.
            WriteSetUp("7");
            run = Run("model.mhydro");
            Assert.Equal(1, run.ExitCode);
            Assert.StartsWith("Failure in MIKE Hydro application:\n7 is not supported yet\n", run.Log);

            // SHE is not a name in EnumRainfallRunoffModelType, so loading throws; the log must
            // quote the value and no engine may start.
            WriteSetUp("RR_MB", Catchment("SHE"));
            run = Run("model.mhydro");
            Assert.Equal(1, run.ExitCode);
            Assert.StartsWith("Failure in MIKE Hydro application:\n", run.Log);
            Assert.Contains("'SHE'", run.Log);
            Assert.DoesNotContain("Launching", run.Log);
        }

        [Fact]
        public void AFailingEngineStopsTheChain()
        {
            File.WriteAllText(Path.Combine(folder, "model.mhydro"), "");
            var run = Run("/M1D /WM model.mhydro");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Error: the input file is empty\nEnd of MIKE1D calculation.", run.Log);
            Assert.DoesNotContain("basin", run.Log);
        }

        [Fact]
        public void AMissingInputFileIsLogged()
        {
            // No set-up file is written, so model.mhydro does not exist in the folder.
            var run = Run("/M1D model.mhydro");
            Assert.Equal(1, run.ExitCode);
            Assert.Contains("Can't launch engine.", run.Log);
            Assert.Contains("model.mhydro", run.Log);
        }
    }
}
