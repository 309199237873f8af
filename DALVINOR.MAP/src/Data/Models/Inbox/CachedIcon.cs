/*
 * Holds one icon by name, both as an ImageSource and as a string, with a cached flag and an expiry
 * time.
 */
using System;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class CachedIcon
    {
        public string IconName { get; set; }
        public ImageSource ImageSource { get; set; }
        public string ImageAsString  { get; set; }
        public bool IsCached { get; set; }
        public DateTime CacheExpiresDttm { get; set; }
    }
}
