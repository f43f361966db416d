// Stand-in for the XNA Framework 3.1 networking (system link and Xbox LIVE, Windows / Xbox 360 only), written for
// this project from its callers. A session lives inside this one process: there are no other machines to find or
// join, and every gamer of a session is local.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    #region Enumerations and Event Arguments

    [Flags]
    public enum SendDataOptions
    {
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
    }

    public enum NetworkSessionType
    {
        SystemLink = 1,
        PlayerMatch,
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected,
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        internal NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        internal InviteAcceptedEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class NetworkSessionJoinException : Exception
    {
        internal NetworkSessionJoinException(string message)
            : base(message)
        {
        }
    }

    #endregion

    #region Session Search

    public sealed class NetworkSessionProperties
    {
        private readonly int?[] _values = new int?[8];

        public int? this[int index]
        {
            get { return _values[index]; }
            set { _values[index] = value; }
        }
    }

    public sealed class AvailableNetworkSession
    {
        private AvailableNetworkSession()
        {
        }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection()
            : base(new List<AvailableNetworkSession>())
        {
        }

        public void Dispose()
        {
        }
    }

    #endregion

    public sealed class NetworkSession : IDisposable
    {
        #region Private Fields

        private sealed class Packet
        {
            public LocalNetworkGamer Sender;
            public byte[] Data;
        }

        private readonly List<NetworkGamer> _allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> _localGamers = new List<LocalNetworkGamer>();
        private readonly GamerCollection<NetworkGamer> _allGamersCollection;
        private readonly GamerCollection<LocalNetworkGamer> _localGamersCollection;
        private readonly Queue<NetworkGamer> _joined = new Queue<NetworkGamer>();
        private readonly Queue<Packet> _packets = new Queue<Packet>();
        private readonly int _maxGamers;

        #endregion

        private NetworkSession(IEnumerable<SignedInGamer> localGamers, int maxGamers)
        {
            _allGamersCollection = new GamerCollection<NetworkGamer>(_allGamers);
            _localGamersCollection = new GamerCollection<LocalNetworkGamer>(_localGamers);
            _maxGamers = maxGamers;
            foreach (SignedInGamer signedInGamer in localGamers)
            {
                LocalNetworkGamer gamer = new LocalNetworkGamer(this, signedInGamer, (byte)_allGamers.Count);
                _allGamers.Add(gamer);
                _localGamers.Add(gamer);
                _joined.Enqueue(gamer);
            }
        }

        #region Properties

        public GamerCollection<NetworkGamer> AllGamers
        {
            get { return _allGamersCollection; }
        }

        public GamerCollection<LocalNetworkGamer> LocalGamers
        {
            get { return _localGamersCollection; }
        }

        public int MaxGamers
        {
            get { return _maxGamers; }
        }

        /// <summary>The session was created here, so this machine hosts it.</summary>
        public bool IsHost
        {
            get { return true; }
        }

        public bool IsDisposed { get; private set; }

        #endregion

        #region Events

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        // Nobody leaves and no session ends inside one process; invites never arrive.
        public event EventHandler<GamerLeftEventArgs> GamerLeft
        {
            add { }
            remove { }
        }

        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded
        {
            add { }
            remove { }
        }

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted
        {
            add { }
            remove { }
        }

        #endregion

        #region Session

        public void StartGame()
        {
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            foreach (NetworkGamer gamer in _allGamers)
            {
                if (gamer.Id == gamerId)
                {
                    return gamer;
                }
            }
            return null;
        }

        /// <summary>Raises GamerJoined for the gamers not yet announced, then delivers the packets sent before this call.</summary>
        public void Update()
        {
            int packetCount = _packets.Count;
            while (_joined.Count > 0)
            {
                NetworkGamer gamer = _joined.Dequeue();
                if (GamerJoined != null)
                {
                    GamerJoined(this, new GamerJoinedEventArgs(gamer));
                }
            }
            for (; packetCount > 0; packetCount--)
            {
                Packet packet = _packets.Dequeue();
                foreach (LocalNetworkGamer gamer in _localGamers)
                {
                    gamer.Deliver(packet.Data, packet.Sender);
                }
            }
        }

        internal void Send(byte[] data, LocalNetworkGamer sender)
        {
            _packets.Enqueue(new Packet { Sender = sender, Data = data });
        }

        public void Dispose()
        {
            IsDisposed = true;
            _packets.Clear();
            _joined.Clear();
        }

        #endregion

        #region Create, Find and Join

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback,
            object asyncState)
        {
            return GamerAsyncResult.Completed(new NetworkSession(localGamers, maxGamers), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((GamerAsyncResult)result).End();
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return GamerAsyncResult.Completed(new AvailableNetworkSessionCollection(), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((GamerAsyncResult)result).End();
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback,
            object asyncState)
        {
            return GamerAsyncResult.Failed(new NetworkSessionJoinException("The session is not available."),
                callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)((GamerAsyncResult)result).End();
        }

        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback,
            object asyncState)
        {
            return GamerAsyncResult.Failed(new NetworkSessionJoinException("There is no invitation to accept."),
                callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return (NetworkSession)((GamerAsyncResult)result).End();
        }

        #endregion
    }
}
