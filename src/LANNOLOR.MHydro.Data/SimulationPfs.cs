namespace LANNOLOR.MHydro.Data
{
    /// <summary>
    /// Simulation specification, section [MH_SimSpec].
    /// </summary>
    public class SimulationPfs
    {
        /// <summary>
        /// RR, the first member, when the file has no SimulationType key.
        /// </summary>
        public EnumSimulationType Type { get; set; }
    }
}
