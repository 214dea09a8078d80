// Stand-in for Firebase.Messaging (Firebase Cloud Messaging, Firebase Unity SDK, not served on NuGet): there is no push
// service here, so no token or message ever arrives by itself; a test can raise one with DeliverToken/DeliverMessage.
using System;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public string MessageId { get; set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message)
        {
            Message = message;
        }

        public FirebaseMessage Message { get; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        // Stand-in only: what a push service would deliver.
        public static void DeliverToken(string token)
        {
            TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token));
        }

        public static void DeliverMessage(FirebaseMessage message)
        {
            MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message));
        }
    }
}
