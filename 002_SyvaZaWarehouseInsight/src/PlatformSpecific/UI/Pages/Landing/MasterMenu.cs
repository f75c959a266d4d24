namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Landing
{
    /// <summary>
    /// Tags of the landing side menu's items (LandingPageMasterPage).
    /// </summary>
    public static class MasterMenu
    {
        public const int Login = 1;
        public const int Configuration = 3;
        public const int About = 4;
        public const int Log = 5;
        public const int SignOut = 6;
    }
}
