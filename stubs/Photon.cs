// Stand-in for Photon PUN and its Realtime client, written for this repository. It is not a
// server: in a room, RaiseEvent records what was sent for the host to show, and the host hands
// the local client the events its teammates send.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }

    public struct SendOptions
    {
        public bool Reliability;
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup
    {
        Others = 0
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;

        /// <summary>
        /// Stand-in only: an event that the teammate with this actor number sent.
        /// </summary>
        public void Deliver(int sender, byte code, object content)
        {
            if (EventReceived != null) EventReceived(new EventData { Code = code, CustomData = content, Sender = sender });
        }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public class Sent
        {
            public byte code;
            public object content;
            public ReceiverGroup receivers;
            public bool reliable;
        }

        public static readonly LoadBalancingClient NetworkingClient = new LoadBalancingClient();
        public static bool InRoom;
        public static bool IsMasterClient;

        /// <summary>
        /// Stand-in only: every event raised in a room, in order.
        /// </summary>
        public static readonly List<Sent> SentEvents = new List<Sent>();

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom) return false;
            SentEvents.Add(new Sent { code = eventCode, content = eventContent, receivers = raiseEventOptions.Receivers, reliable = sendOptions.Reliability });
            return true;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public int OwnerActorNr;
    }
}
