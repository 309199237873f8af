/*
 * UI element kinds that can be named, from buttons, switches and cells to gestures, text changes
 * and page loads, plus three application states: inactive, active and background.
 */
namespace DALVINOR.MAP
{
    public enum ElementType
    {
        Button,
        Page,
        SwitchOn,
        SwitchOff,
        SwitchCellOn,
        SwitchCellOff,
        TextCell,
        ViewCell,
        MenuItem,
        ToolbarItem,
        TapGestureRecognizer,
        DisplayActionSheet,
        TabbedCurrentPageChanged,
        ListView,
        TextChanged,
        PageLoad,
        Stepper,
        FingerprintAuth,
        RemoteTag
    }

    public enum ApplicationState
    {
        Inactive,
        Active,
        Background
    }
}
