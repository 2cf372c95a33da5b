/*
 * Names of the rainfall-runoff model a catchment section can give.
 */
namespace LANNOLOR.MHydro.Data
{
    public enum EnumRainfallRunoffModelType
    {
        NONE,
        NAM
    }
}
