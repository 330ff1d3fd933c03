/*
 * Server-side observer that registers client channels on connect and removes them on disconnect.
 * It also listens to the channel list, so every insertion or removal is queued as a Connect or
 * Disconnect message whose content is the client Id.
 */
using SOLLEVO.WCF.Network;
using System;
using System.Linq;

namespace SOLLEVO.WCF.Framework
{
    internal class ServerObserver : ObserverBase
    {

        public ServerObserver(Managers managers): base(managers)
        {
            Managers.Channels.ChannelRemoved += Instance_ChannelRemoved;
            Managers.Channels.ChannelInserted += Instance_ChannelInserted;
        }

        protected override int Connect(string clientID, IDuplexCallback callback)
        {
            // A client Id already in the channel list is refused with SameClienIdError, and the
            // existing channel is kept.
            if (Managers.Channels.ChannelIDs.Any(s => s.Equals(clientID)))
            {
                WCFLog.Error("存在同名的客户端Id:" + clientID + ",直接返回503错误，不做处理");
                return ResponseInfo.SameClienIdError;
            }
            Managers.Channels.InsertChannel(clientID, callback);

            return ResponseInfo.Success;
        }

        protected override void Disconnect(string clientID)
        {
            Managers.Channels.RemoveChannel(clientID);
        }

        private void Instance_ChannelRemoved(object sender, string clientID)
        {
            // The message goes through the dispatcher, so the registered disconnect and connect
            // handlers run from a worker queue rather than directly inside this event handler.
            RequestMessage requestMessage = new RequestMessage(new RequestMessageHeader(Managers.ChannelInfo.ServerId, 5000)
            {
                Type = MessageType.Disconnect
            }, clientID);
            Managers.Dispatcher.PushMessage(requestMessage);
        }

        private void Instance_ChannelInserted(object sender, string clientID)
        {
            RequestMessage requestMessage = new RequestMessage(new RequestMessageHeader(Managers.ChannelInfo.ServerId, 5000)
            {
                Type = MessageType.Connect
            }, clientID);
            Managers.Dispatcher.PushMessage(requestMessage);
        }
    }
}
