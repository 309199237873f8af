using System.Collections.Generic;
using MemoryStream = System.IO.MemoryStream;

using Android.Content;
using Android.Graphics;
using Android.Views;

namespace DALVINOR.MAP.Droid.Implementations.Controls;

/// <summary>
/// A surface the user draws on with a finger: each touch from down to up is a stroke in the line
/// colour and pen width set when it began.
/// </summary>
public class DrawView : View
{
    private readonly List<(Path Path, Paint Paint)> _strokes = new List<(Path, Paint)>();

    public DrawView(Context context)
        : base(context)
    {
    }

    public Color CurrentLineColor { get; set; }

    /// <summary>
    /// The pen width in pixels.
    /// </summary>
    public float PenWidth { get; set; }

    public override bool OnTouchEvent(MotionEvent e)
    {
        switch (e.Action)
        {
            case MotionEventActions.Down:
                var path = new Path();
                path.MoveTo(e.GetX(), e.GetY());
                var paint = new Paint { Color = CurrentLineColor, StrokeWidth = PenWidth, AntiAlias = true };
                paint.SetStyle(Paint.Style.Stroke);
                _strokes.Add((path, paint));
                break;

            case MotionEventActions.Move:
            case MotionEventActions.Up:
                if (_strokes.Count > 0)
                    _strokes[_strokes.Count - 1].Path.LineTo(e.GetX(), e.GetY());
                break;
        }

        Invalidate();
        return true;
    }

    protected override void OnDraw(Canvas canvas)
    {
        foreach (var (path, paint) in _strokes)
            canvas.DrawPath(path, paint);
    }

    public void Clear()
    {
        _strokes.Clear();
        Invalidate();
    }

    /// <summary>
    /// The drawing as PNG bytes, at the view's size, on a transparent background.
    /// </summary>
    public byte[] GetImageBytes()
    {
        using var bitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
        Draw(new Canvas(bitmap));

        using var stream = new MemoryStream();
        bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
        return stream.ToArray();
    }
}
