// Stand-in for Acr.UserDialogs.ToastConfig: what a toast shows and how.
using System.Drawing;

namespace Acr.UserDialogs
{
    public enum ToastPosition
    {
        Bottom,
        Top
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public Color? MessageTextColor { get; set; }

        public Color? BackgroundColor { get; set; }

        public ToastPosition Position { get; set; }
    }
}
