namespace LANNOLOR.MHydro.Data
{
    /// <summary>
    /// One catchment, a section directly inside [MH_Catchment].
    /// </summary>
    public class CatchmentPfs
    {
        /// <summary>
        /// NONE, the first member, when the catchment has no RainfallRunoffModel key.
        /// </summary>
        public EnumRainfallRunoffModelType RainfallRunoffModel { get; set; }
    }
}
