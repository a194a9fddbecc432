/*
 * Declares switching the status bar between light, dark and default content.
 */
namespace LorraZo.Extensions
{
    public interface IStatusBarStyleManager
    {
        void SetLightContent();
        void SetDarkContent();
        void SetDefaultContent();
    }
}
