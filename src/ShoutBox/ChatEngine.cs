/*
 * A SignalR hub that keeps the connected users and the last 20 messages in static lists. These
 * lists are shared by every hub instance in the process and guarded by one lock on ConnectedUsers.
 * Connect registers a connection once, sends the caller the full user list and message history,
 * and tells everyone else. OnDisconnected removes the user and broadcasts the new count.
 * SendMessageToAll caches a non-blank message, then broadcasts it to all clients.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ShoutBox
{
    [HubName("chatEngine")]
    public class ChatEngine : Hub
    {
        private const string OwnerColor = "hotpink";
        /// <summary>
        /// Static, so the list outlives each per-call hub instance.
        /// </summary>
        public static List<UserDetail> ConnectedUsers = new List<UserDetail>();
        /// <summary>
        /// Holds messages oldest first, capped at 20 by AddMessageinCache.
        /// </summary>
        private static List<MessageDetail> CurrentMessage = new List<MessageDetail>();

        public void Connect(string userName)
        {
            var id = Context.ConnectionId;
            var color = OwnerColor;

            lock (ConnectedUsers)
            {
                // A repeated Connect from the same connection does nothing and sends no callbacks.
                if (ConnectedUsers.Count(x => x.ConnectionID == id) == 0)
                {
                    ConnectedUsers.Add(new UserDetail { ConnectionID = id, UserName = userName });
                    Clients.Caller.onConnected(id, userName, color, ConnectedUsers, CurrentMessage);
                    // Other clients receive only the new count, not the whole list.
                    Clients.AllExcept(id).onNewUserConnected(id, userName, color, ConnectedUsers.Count);

                }
            }
        }

        public override Task OnDisconnected(bool UserDisconnected)
        {
            lock (ConnectedUsers)
            {
                var item = ConnectedUsers.FirstOrDefault(x => x.ConnectionID == Context.ConnectionId);
                var name = item != null ? item.UserName : null;

                // Connections that never called Connect are not listed, so no broadcast is sent
                // for them.
                if (item != null)
                {
                    ConnectedUsers.Remove(item);
                    Clients.All.onUserDisconnected(Context.ConnectionId, name, ConnectedUsers.Count);
                }
            }

            return base.OnDisconnected(UserDisconnected);
        }

        public void SendMessageToAll(string userName, string message)
        {
            var color = OwnerColor;
            // Server local time in 24-hour form, e.g. 14:05.
            var timeStamp = DateTime.Now.ToString("HH:mm");
            // Whitespace-only text is neither cached nor broadcast; a null message throws in Trim.
            if (message.Trim() == string.Empty) return;
            else { AddMessageinCache(userName, color, message, timeStamp); }
            Clients.All.messageReceived(userName, color, message, timeStamp);
        }

        private void AddMessageinCache(string userName, string color, string message, string timeStamp)
        {
            lock (ConnectedUsers)
            {
                CurrentMessage.Add(new MessageDetail { UserName = userName, Color = color, Message = message, TimeStamp = timeStamp });
                // Adding a 21st message makes Count 21, so index 0, the oldest, is dropped and the
                // 20 newest remain.
                if (CurrentMessage.Count > 20)
                    CurrentMessage.RemoveAt(0);
            }
        }
    }

    public class UserDetail
    {
        public string ConnectionID { get; set; }

        public string UserName { get; set; }
    }

    public class MessageDetail
    {
        public string UserName { get; set; }

        public string Color { get; set; }

        public string Message { get; set; }

        public string TimeStamp { get; set; }
    }
}
