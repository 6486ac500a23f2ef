/*
 * The ids of the views that the panel controllers name through constants; each equals the name of
 * the view's GameObject in the main scene (UIView takes its id from that name).
 */
namespace BrataRen.CityMerge.UI
{
    public static class AppViews
    {
        public const string NEW_BUILDING_PANEL = "new_building_panel";
        public const string INFO_PANEL = "info_panel";
        public const string ERROR_PANEL = "error_panel";
        public const string FASTER_CRATES_POPUP = "faster_crates_popup";
        public const string LOADING_PANEL = "loading_panel";
        public const string RATE_US = "rate_us_panel";
    }
}
