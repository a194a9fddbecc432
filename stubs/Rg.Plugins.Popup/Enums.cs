// Stand-in for the Rg.Plugins.Popup package (not served here): only the members LorraZo calls.
using System;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Bottom
    }

    [Flags]
    public enum PaddingSide
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8
    }
}
