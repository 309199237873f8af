/*
 * Small display helpers: one checks orientation from the device's main display size, and one
 * converts animation lengths using the app-wide scale factor.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace DALVINOR.MAP.Helpers
{
    public static class DisplayHelper
    {
        public static bool IsPortrait(this Page p)
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            if (mainDisplayInfo.Width < mainDisplayInfo.Height)
                return true;
            else
                return false;
        }

        public static bool ConvertToAnimationLength(int desiredLength,out uint finalLength)
        {
            // The length is scaled and rounded, e.g. 250 with a factor of 0.5 gives 125; a result
            // of zero returns false.
            finalLength = Convert.ToUInt32(Math.Round(desiredLength * App.AnimationScaleDuration));
            if (finalLength == 0)
            {
                return false;
            }else
            {
                return true;
            }
        }
    }
}
