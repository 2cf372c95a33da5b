/*
 * Names of the simulation types a set-up file can give.
 */
namespace LANNOLOR.MHydro.Data
{
    public enum EnumSimulationType
    {
        RR,
        RR_MB
    }
}
