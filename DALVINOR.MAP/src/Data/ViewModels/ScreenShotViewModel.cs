/*
 * Takes a screenshot through a platform-registered IScreenshotManager and returns it as an
 * in-memory stream. SendEmail writes such a stream to a fixed PNG file in the documents folder,
 * then opens the device mail composer with that file attached and the given text as the body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;
using DALVINOR.MAP.Interfaces.UI_Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Attachment = System.Net.Mail.Attachment;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class ScreenShotViewModel
    {
        public ScreenShotViewModel()
        {
        }

        public async Task<Stream> SnapShot()
        {
            var buf = await DependencyService.Get<IScreenshotManager>().CaptureAsync();
            // The new MemoryStream starts at position 0, so a caller can pass it straight to
            // SendEmail.
            return new MemoryStream(buf);
        }

        public async Task SendEmail(Stream stream, string m = " ")
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "screenshot.png");
            // Every call uses the same file name, so only the latest screenshot is kept on disk.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            // The input is read from its current position. Disposing the file here closes it
            // before the composer attaches it.
            using (var file = File.Create(path))
            {
                CopyStream(stream, file);
            }

            var mail = new MailMessage();
            mail.Attachments.Add(new Attachment(path));


            var to = new List<string> { "mobile-feedback@members.example" };

            await Email.ComposeAsync(new EmailMessage
            {
                Subject = "Trip Feedback",
                Body = m,
                To = to,
                Attachments = { new EmailAttachment(path) }
            });
        }

        public static void CopyStream(Stream input, Stream output)
        {
            // The buffer holds 8 KB. Only len bytes are written, because the last chunk may be
            // partial: 20,000 bytes go out as 8192, 8192 and 3616.
            var buffer = new byte[8 * 1024];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0) output.Write(buffer, 0, len);
        }
    }
}
