using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace DALVINOR.MAP.Droid.Implementations.Controls;

/// <summary>
/// A menu item's icon with a badge: a filled circle at its top right corner with the badge text.
/// </summary>
public class BadgeDrawable : Drawable
{
    private readonly Drawable _icon;
    private readonly string _text;
    private readonly Color _backgroundColor;
    private readonly Color _textColor;

    public BadgeDrawable(Drawable icon, string text, Color backgroundColor, Color textColor)
    {
        _icon = icon;
        _text = text;
        _backgroundColor = backgroundColor;
        _textColor = textColor;
    }

    /// <summary>
    /// Shows the text in a badge on the menu item's icon.
    /// </summary>
    public static void SetBadgeText(Context context, IMenuItem item, string text, Color backgroundColor, Color textColor)
    {
        var icon = item.Icon is BadgeDrawable badge ? badge._icon : item.Icon;
        item.SetIcon(new BadgeDrawable(icon, text, backgroundColor, textColor) { Bounds = item.Icon?.Bounds ?? new Rect() });
    }

    public override void Draw(Canvas canvas)
    {
        _icon?.Draw(canvas);

        var radius = System.Math.Min(Bounds.Width(), Bounds.Height()) / 4f;
        var centerX = Bounds.Right - radius;
        var centerY = Bounds.Top + radius;
        canvas.DrawCircle(centerX, centerY, radius, new Paint { Color = _backgroundColor, AntiAlias = true });
        canvas.DrawText(_text, centerX, centerY + radius / 2, new Paint { Color = _textColor, AntiAlias = true });
    }
}
