/*
 * Three AD sync choices; None comes first, so it is 0 and the default value.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public enum ADSyncFlag
    {
        None,
        ReportMismatch,
        UpdateAD
    }
}
