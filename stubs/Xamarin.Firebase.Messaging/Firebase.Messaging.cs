// Stand-in for Firebase.Messaging: the service base that Firebase calls with a new token and with each
// message, and the message (its sender and data). The stand-in device builds a message from what the
// hub stand-in sends for it and hands it to the app's service.
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        RemoteMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = data;
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }

        public class Builder : Java.Lang.Object
        {
            readonly string _to;
            readonly Dictionary<string, string> _data = new Dictionary<string, string>();

            public Builder(string to) => _to = to;

            public Builder AddData(string key, string value)
            {
                _data[key] = value;
                return this;
            }

            public RemoteMessage Build() => new RemoteMessage(_to, new Dictionary<string, string>(_data));
        }
    }
}
