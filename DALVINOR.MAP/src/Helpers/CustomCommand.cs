using System;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    /// <summary>
    /// A command that records the tap as a tracking event (page class, element StyleId, element
    /// type) before it runs its action.
    /// </summary>
    public class CustomCommand : Command
    {
        public CustomCommand(string styleId, string className, ElementType elementType, Action execute, string custom = null)
            : base(async () =>
            {
                await TrackingEventHelper.SaveTrackingEventAsync(className, styleId, elementType, custom);
                execute();
            })
        {
        }
    }
}
