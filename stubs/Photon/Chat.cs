// Stand-in for Photon Chat and its server (not Photon Chat): the chat client that ChatGui calls,
// and an in-process chat server. A client's events arrive when its Service() runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Chat;

namespace Photon.Chat
{
    /// <summary>
    /// Declares only three callbacks; Photon Chat's IChatClientListener also requires others, such
    /// as OnDisconnected and OnPrivateMessage.
    /// </summary>
    public interface IChatClientListener
    {
        void OnConnected();
        void OnSubscribed(string[] channels, bool[] results);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
    }

    public class AuthenticationValues
    {
        public readonly string UserId;
        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public class ChatChannel
    {
        public readonly List<string> Senders = new List<string>();
        public readonly List<object> Messages = new List<object>();

        public string ToStringMessages() => string.Concat(Senders.Select((s, i) => s + ": " + Messages[i] + "\n"));
    }

    public class ChatClient
    {
        readonly IChatClientListener listener;
        readonly Queue<Action> events = new Queue<Action>();
        readonly Dictionary<string, ChatChannel> channels = new Dictionary<string, ChatChannel>();
        public string UserId { get; private set; }

        public ChatClient(IChatClientListener listener) { this.listener = listener; }

        /// <summary>Refused without an AppId.</summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (string.IsNullOrEmpty(appId)) return false;
            UserId = authValues.UserId;
            events.Enqueue(listener.OnConnected);
            return true;
        }

        public void Service()
        {
            while (events.Count > 0) events.Dequeue()();
        }

        public bool Subscribe(string[] channels)
        {
            ExitGames.Client.Photon.ChatServer.Subscribe(this, channels);
            events.Enqueue(() =>
            {
                foreach (string name in channels) this.channels[name] = new ChatChannel();
                // Every channel is reported as subscribed here, while in Photon Chat the server's
                // answer sets each result.
                listener.OnSubscribed(channels, channels.Select(c => true).ToArray());
            });
            return true;
        }

        public bool PublishMessage(string channelName, object message) => ExitGames.Client.Photon.ChatServer.Publish(channelName, UserId, message);

        public bool TryGetChannel(string channelName, out ChatChannel channel) => channels.TryGetValue(channelName, out channel);

        internal void Receive(string channelName, string sender, object message) => events.Enqueue(() =>
        {
            channels[channelName].Senders.Add(sender);
            channels[channelName].Messages.Add(message);
            listener.OnGetMessages(channelName, new[] { sender }, new[] { message });
        });
    }
}

namespace ExitGames.Client.Photon
{
    /// <summary>Stand-in for the chat server: its channels and their subscribers, in this process.</summary>
    public static class ChatServer
    {
        static readonly Dictionary<string, List<ChatClient>> subscribers = new Dictionary<string, List<ChatClient>>();

        internal static void Subscribe(ChatClient client, string[] channels)
        {
            foreach (string name in channels)
            {
                if (!subscribers.ContainsKey(name)) subscribers[name] = new List<ChatClient>();
                subscribers[name].Add(client);
            }
        }

        /// <summary>Sends the message to every subscriber of the channel; false where there is none.</summary>
        internal static bool Publish(string channelName, string sender, object message)
        {
            if (channelName == null || !subscribers.TryGetValue(channelName, out List<ChatClient> clients)) return false;
            clients.ForEach(c => c.Receive(channelName, sender, message));
            return true;
        }
    }
}
