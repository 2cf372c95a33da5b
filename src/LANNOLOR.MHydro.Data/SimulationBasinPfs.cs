namespace LANNOLOR.MHydro.Data
{
    /// <summary>
    /// Engines of the basin simulation, section [MH_SimSpec_Modules_MB].
    /// </summary>
    public class SimulationBasinPfs
    {
        /// <summary>
        /// Each flag stays false unless its key appears; bool.Parse takes only true/false, any
        /// case.
        /// </summary>
        public bool ExecuteEngine_MB { get; set; }
        public bool ExecuteEngine_MB_Sim { get; set; }
        public bool ExecuteEngine_RR { get; set; }
        public bool ExecuteEngine_RR_Sim { get; set; }
    }
}
