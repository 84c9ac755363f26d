/*
 * Values of the HourlyRateBy setting, choosing the daily pay column used as regular pay.
 */
namespace AldeFen.Helper
{
    public enum HourlyRateBy
    {
        TotalSalary = 1,
        BasicSalary = 2,
        BandCodes = 3,
    }
}
