/*
 * Declares a flag that enables a custom back button action, along with that action.
 */
using System;
namespace DALVINOR.MAP.Interfaces.UI_Interfaces
{
    public interface IBackButtonOverride
    {
        bool EnableBackButtonOverride { get; set; }
        Action CustomBackButtonAction { get; set; }
    }
}
