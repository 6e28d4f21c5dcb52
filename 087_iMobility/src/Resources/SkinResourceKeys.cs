/*
 * Declares string constants whose values match their own names, for title bar brush keys.
 */
namespace iMobility.Resources
{
    public static class SkinResourceKeys 
    {
        public const string TitleBarBackgroundBrush = "TitleBarBackgroundBrush";
        public const string TitleBarTextBrush = "TitleBarTextBrush";
    }

}
