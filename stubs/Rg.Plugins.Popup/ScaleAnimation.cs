// Stand-in for the Rg.Plugins.Popup package (not served here): only the members LorraZo calls.
using Rg.Plugins.Popup.Enums;

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// How a popup moves and scales in and out; the headless device shows popups without animating.
    /// </summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }

        public double ScaleIn { get; set; }

        public double ScaleOut { get; set; }
    }
}
