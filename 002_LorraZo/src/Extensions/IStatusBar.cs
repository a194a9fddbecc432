/*
 * Declares hiding and showing of the device status bar.
 */
namespace LorraZo.Extensions
{
    public interface IStatusBar
    {
        void HideStatusBar();
        void ShowStatusBar();
    }
}
