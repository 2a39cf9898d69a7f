namespace Pelrevio.MyPasswordApp.Pages
{
    /// <summary>
    /// A vault tab: the flags say which client rows the page lists.
    /// </summary>
    public interface IPage
    {
        bool IsPersonalVault { get; }
        bool IsCompanyVault { get; }
    }
}
