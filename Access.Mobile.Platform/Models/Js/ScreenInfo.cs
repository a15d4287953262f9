/*
 * Screen height and width, plus orientation and rotation as enums from the shared abstractions, as
 * the web app receives them.
 */
using Access.Mobile.Platform.Abstractions.Enums;

namespace Access.Mobile.Platform.Models.Js
{
    public class ScreenInfo
    {
        public double ScreenHeight { get; set; }
        public double ScreenWidth { get; set; }
        public DisplayOrientation DisplayOrientation { get; set; }
        public DisplayRotation DisplayRotation { get; set; }
    }
}
