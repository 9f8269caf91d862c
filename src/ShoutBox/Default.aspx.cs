/*
 * A Web Forms page that acts as a SignalR client of the chatEngine hub and renders what the hub
 * sends into server-side controls. On each load it starts a hub connection, registers handlers for
 * the four hub callbacks, and then calls Connect under the fixed name "Visitor". The handlers are
 * registered before Connect is invoked so that the hub's onConnected reply has a handler. They
 * append or prepend HTML-encoded markup to the user list and chat area. The connection is disposed
 * when the page unloads.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.AspNet.SignalR.Client;

namespace ShoutBox
{
    public partial class Default : System.Web.UI.Page
    {
        /// <summary>
        /// A field initializer, so each page instance, and thus each request, gets its own
        /// connection.
        /// </summary>
        HubConnection hubConnection = new HubConnection("http://localhost:55398/");
        IHubProxy chatEngine;

        protected void Page_Load(object sender, EventArgs e)
        {
            chatEngine = hubConnection.CreateHubProxy("chatEngine");
            // Blocks the request until the connection is up, before any hub method is invoked.
            hubConnection.Start().Wait();

            chatEngine.On<string, string, string, List<UserDetail>, List<MessageDetail>>("onConnected", (id, Username, Color, ConnectedUsers, CurrentMessage) => onConnected(id, Username, Color, ConnectedUsers, CurrentMessage));
            chatEngine.On<string, string, string, int>("onNewUserConnected", (id, Username, Color, ConnectedUsers) => onNewUserConnected(id, Username, Color, ConnectedUsers));
            chatEngine.On<string, string, int>("onUserDisconnected", (id, name, ConnectedUsers) => onUserDisconnected(id, name, ConnectedUsers));
            chatEngine.On<string, string, string, string>("messageReceived", (userName, color, message, TimeStamp) => messageReceived(userName, color, message, TimeStamp));

            chatEngine.Invoke("Connect", "Visitor").Wait();
        }

        protected void SendMessage_Click(object sender, EventArgs e)
        {
            
            // Sends the text box content under the same fixed name; the hub drops blank text.
            chatEngine.Invoke("SendMessageToAll", "Visitor", MessageArea.Text).Wait();
        }

        protected void Page_Unload(object sender, EventArgs e)
        {
            // Closes the connection opened in Page_Load for this request.
            hubConnection.Dispose();
        }

        /*
         * SignalR Methods
         */
        
        //When user connects
        private void onConnected(string id, string Username, string Color, List<UserDetail> ConnectedUsers, List<MessageDetail> CurrentMessage)
        {
            ActiveUsers.Text = ConnectedUsers.Count.ToString();

            for (int i = 0; i < ConnectedUsers.Count; i++)
            {
                // Every span uses the caller's color because the hub sends one color for all
                // users. Entries are appended, so the list grows with each call.
                ActiveUserList.InnerHtml = ActiveUserList.InnerHtml + "<span id=" + HttpUtility.HtmlAttributeEncode(ConnectedUsers[i].ConnectionID) + " style='color: " + HttpUtility.HtmlAttributeEncode(Color) + "'>" + HttpUtility.HtmlEncode(ConnectedUsers[i].UserName) + "  </span>";
            }

            for (int i = 0; i < CurrentMessage.Count; i++)
            {
                // Each message is put before the existing markup, so walking the history oldest
                // first leaves the newest on top: [A, B, C] renders as C, B, A.
                MainChat.InnerHtml = "<div class='MessageBody'><div class='ChatUser'><span style='color: " + HttpUtility.HtmlAttributeEncode(CurrentMessage[i].Color) + ";'>" + HttpUtility.HtmlEncode(CurrentMessage[i].UserName) + ":</span></div><div class='ChatMessage'>" + HttpUtility.HtmlEncode(CurrentMessage[i].Message) + "</div><i class='TimeStamp glyphicon glyphicon-time'> " + HttpUtility.HtmlEncode(CurrentMessage[i].TimeStamp) + "</i></div><br /><br />" + MainChat.InnerHtml;
            }
        }

        //Add New User
        private void onNewUserConnected(string id, string Username, string Color, int ConnectedUsers)
        {
            ActiveUsers.Text = ConnectedUsers.ToString();
            // This markup must match, character for character, what onUserDisconnected rebuilds,
            // or that user's span cannot be removed.
            ActiveUserList.InnerHtml = ActiveUserList.InnerHtml + "<span id=" + HttpUtility.HtmlAttributeEncode(id) + " style='color: " + HttpUtility.HtmlAttributeEncode(Color) + "'>" + HttpUtility.HtmlEncode(Username) + "  </span>";
        }

        //User Disconnects
        private void onUserDisconnected(string id, string name, int ConnectedUsers)
        {
            ActiveUsers.Text = ConnectedUsers.ToString();
            // Must equal the color the span was written with, which is the hub's owner color, for
            // the Replace below to match.
            string owncolor = "hotpink";
 
            // Removes every exact match of the rebuilt span; if nothing matches, the list is left
            // unchanged.
            string html = ActiveUserList.InnerHtml.Replace("<span id=" + HttpUtility.HtmlAttributeEncode(id) + " style='color: " + HttpUtility.HtmlAttributeEncode(owncolor) + "'>" + HttpUtility.HtmlEncode(name) + "  </span>", string.Empty);
            ActiveUserList.InnerHtml = html;
        }

        //Recieve Messages
        private void messageReceived(string userName, string color, string message, string timeStamp)
        {
            // New messages go on top, with every field HTML-encoded or attribute-encoded.
            MainChat.InnerHtml = "<div class='MessageBody'><div class='ChatUser'><span style='color: " + HttpUtility.HtmlAttributeEncode(color) + ";'>" + HttpUtility.HtmlEncode(userName) + ":</span></div><div class='ChatMessage'>" + HttpUtility.HtmlEncode(message) + "</div><i class='TimeStamp glyphicon glyphicon-time'> " + HttpUtility.HtmlEncode(timeStamp) + "</i></div><br /><br />" + MainChat.InnerHtml;
        }
    }
}
