// Stand-in for Android.Views and Android.Graphics: native views only hold what the app sets on them
// (nothing is drawn on a screen here; the stand-in device prints Xamarin.Forms' views).
using System;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    public interface IBinder
    {
    }

    public interface IMenuItem
    {
        Android.Graphics.Drawables.Drawable Icon { get; }

        IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon);
    }

    public interface IMenu
    {
        int Size();

        IMenuItem GetItem(int index);
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    /// <summary>A touch on the screen, at a point of the view, in pixels.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float _x, _y;

        MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);

        public float GetX() => _x;

        public float GetY() => _y;
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }

        public Android.Content.Res.Resources Resources => Context?.Resources;

        public int Id { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>The size the view is laid out at, in pixels.</summary>
        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>Lays the view out at a size (the device does it for a view it shows).</summary>
        public void Layout(int left, int top, int right, int bottom)
        {
            Width = right - left;
            Height = bottom - top;
        }

        /// <summary>A touch on the view goes to its OnTouchEvent.</summary>
        public bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>Draws the view on the canvas.</summary>
        public void Draw(Android.Graphics.Canvas canvas) => OnDraw(canvas);

        protected virtual void OnDraw(Android.Graphics.Canvas canvas)
        {
        }

        public IBinder WindowToken => null;

        public virtual View FindViewById(int id) => Id == id ? this : null;

        public void Invalidate()
        {
        }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
        }

        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint)
        {
        }
    }

    public class ViewGroup : View
    {
        readonly System.Collections.Generic.List<View> _children = new System.Collections.Generic.List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child) => _children.Add(child);

        public void RemoveView(View child) => _children.Remove(child);

        public override View FindViewById(int id) => base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }

            public int Height { get; }
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => false;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Transparent => new Color(0, 0, 0, 0);

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill = 0,
            Stroke = 1,
        }

        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public bool AntiAlias { get; set; }

        public Style PaintStyle { get; private set; }

        public void SetStyle(Style style) => PaintStyle = style;
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }
    }

    /// <summary>A path of straight lines (MoveTo, LineTo), as a finger draws it.</summary>
    public class Path : Java.Lang.Object
    {
        internal System.Collections.Generic.List<System.Collections.Generic.List<(float x, float y)>> Strokes { get; } = new System.Collections.Generic.List<System.Collections.Generic.List<(float, float)>>();

        public void MoveTo(float x, float y) => Strokes.Add(new System.Collections.Generic.List<(float, float)> { (x, y) });

        public void LineTo(float x, float y)
        {
            if (Strokes.Count == 0)
                MoveTo(0, 0);
            Strokes[Strokes.Count - 1].Add((x, y));
        }

        public void Reset() => Strokes.Clear();
    }

    /// <summary>Pixels in memory, ARGB; PNG out.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        public enum Config
        {
            Argb8888 = 5,
        }

        public enum CompressFormat
        {
            Png = 1,
        }

        Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new int[width * height];
        }

        public int Width { get; }

        public int Height { get; }

        internal int[] Pixels { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public int GetPixel(int x, int y) => Pixels[y * Width + x];

        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            Png.Write(this, stream);
            return true;
        }
    }

    /// <summary>Draws into a bitmap: colours, rectangles, circles and paths (lines of the paint's width).</summary>
    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap _bitmap;

        public Canvas(Bitmap bitmap) => _bitmap = bitmap;

        public void DrawRect(RectF rect, Paint paint) => Fill((x, y) => x >= rect.Left && x < rect.Right && y >= rect.Top && y < rect.Bottom, paint.Color);

        /// <summary>Text is not drawn: the stand-in has no fonts.</summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint) => Fill((x, y) => (x - cx) * (x - cx) + (y - cy) * (y - cy) <= radius * radius, paint.Color);

        public void DrawPath(Path path, Paint paint)
        {
            var half = System.Math.Max(paint.StrokeWidth, 1) / 2;
            foreach (var stroke in path.Strokes)
            {
                for (var i = 0; i < stroke.Count; i++)
                {
                    var (x1, y1) = stroke[i];
                    var (x2, y2) = stroke[System.Math.Min(i + 1, stroke.Count - 1)];
                    Fill((x, y) => Distance(x, y, x1, y1, x2, y2) <= half, paint.Color,
                        System.Math.Min(x1, x2) - half, System.Math.Min(y1, y2) - half, System.Math.Max(x1, x2) + half, System.Math.Max(y1, y2) + half);
                }
            }
        }

        static float Distance(float px, float py, float x1, float y1, float x2, float y2)
        {
            float dx = x2 - x1, dy = y2 - y1, length = dx * dx + dy * dy;
            var t = length == 0 ? 0 : System.Math.Max(0, System.Math.Min(1, ((px - x1) * dx + (py - y1) * dy) / length));
            float ex = x1 + t * dx - px, ey = y1 + t * dy - py;
            return (float)System.Math.Sqrt(ex * ex + ey * ey);
        }

        void Fill(System.Func<float, float, bool> inside, Color color, float left = 0, float top = 0, float right = float.MaxValue, float bottom = float.MaxValue)
        {
            int x0 = System.Math.Max(0, (int)left), y0 = System.Math.Max(0, (int)top);
            int x1 = (int)System.Math.Min(_bitmap.Width - 1, right), y1 = (int)System.Math.Min(_bitmap.Height - 1, bottom);
            for (var y = y0; y <= y1; y++)
                for (var x = x0; x <= x1; x++)
                    if (inside(x + 0.5f, y + 0.5f))
                        _bitmap.Pixels[y * _bitmap.Width + x] = color.ToArgb();
        }
    }

    /// <summary>PNG encoding: RGBA, 8 bits a channel, one zlib stream.</summary>
    static class Png
    {
        static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (var k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public static void Write(Bitmap bitmap, System.IO.Stream stream)
        {
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new System.IO.MemoryStream();
            BigEndian(header, (uint)bitmap.Width);
            BigEndian(header, (uint)bitmap.Height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(stream, "IHDR", header.ToArray());

            var raw = new System.IO.MemoryStream();
            for (var y = 0; y < bitmap.Height; y++)
            {
                raw.WriteByte(0);
                for (var x = 0; x < bitmap.Width; x++)
                {
                    var argb = bitmap.GetPixel(x, y);
                    raw.Write(new[] { (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24) }, 0, 4);
                }
            }

            var data = new System.IO.MemoryStream();
            data.Write(new byte[] { 0x78, 0x9C }, 0, 2);
            using (var deflate = new System.IO.Compression.DeflateStream(data, System.IO.Compression.CompressionLevel.Optimal, true))
                deflate.Write(raw.ToArray(), 0, (int)raw.Length);
            BigEndian(data, Adler32(raw.ToArray()));
            Chunk(stream, "IDAT", data.ToArray());
            Chunk(stream, "IEND", new byte[0]);
        }

        static void Chunk(System.IO.Stream stream, string type, byte[] data)
        {
            BigEndian(stream, (uint)data.Length);
            var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            stream.Write(typed, 0, typed.Length);
            var crc = 0xFFFFFFFFu;
            foreach (var b in typed)
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            BigEndian(stream, crc ^ 0xFFFFFFFFu);
        }

        static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (var d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }

            return (b << 16) | a;
        }

        static void BigEndian(System.IO.Stream stream, uint value) => stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
    }

    public class Typeface : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; set; } = new Rect();

        public abstract void Draw(Canvas canvas);
    }
}

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }
}
