// Stand-in for the XNA Framework 3.1 networking (system link and Xbox LIVE, Windows / Xbox 360 only), written for
// this project from its callers. There are no other machines: the consoles of a session are in this one process, and
// each NetworkSession object is one console's view of it. Create publishes a session, Find lists the open ones, Join
// gives the joining console its own view, and an invitation is accepted at once. Update announces the gamers who
// joined and left and the end of the session, then delivers the packets. No sockets, no threads.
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

        /// <summary>Each property set in the search has the same value here.</summary>
        internal bool Matches(NetworkSessionProperties search)
        {
            for (int i = 0; i < _values.Length; i++)
            {
                if (search[i] != null && search[i] != _values[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(NetworkSession.Link link, List<SignedInGamer> localGamers)
        {
            Link = link;
            LocalGamers = localGamers;
        }

        internal NetworkSession.Link Link { get; private set; }

        /// <summary>The searching console's gamers, who join.</summary>
        internal List<SignedInGamer> LocalGamers { get; private set; }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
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

        /// <summary>A session as every console sees it: the views of it, its gamers (each the local gamer of the
        /// view that holds it), and the host's view.</summary>
        internal sealed class Link
        {
            public readonly List<NetworkSession> Views = new List<NetworkSession>();
            public readonly List<LocalNetworkGamer> Gamers = new List<LocalNetworkGamer>();
            public NetworkSession Host;
            public NetworkSessionProperties Properties;
            public int MaxGamers;
            public int NextId;

            public bool IsOpen
            {
                get { return !Host.IsDisposed && Gamers.Count < MaxGamers; }
            }
        }

        private sealed class Packet
        {
            public byte SenderId;
            public byte[] Data;
        }

        private static readonly List<Link> _links = new List<Link>();
        private static readonly Dictionary<SignedInGamer, Link> _invites = new Dictionary<SignedInGamer, Link>();

        private readonly Link _link;
        private readonly List<NetworkGamer> _allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> _localGamers = new List<LocalNetworkGamer>();
        private readonly GamerCollection<NetworkGamer> _allGamersCollection;
        private readonly GamerCollection<LocalNetworkGamer> _localGamersCollection;
        private readonly Queue<Action> _events = new Queue<Action>();
        private readonly Queue<Packet> _packets = new Queue<Packet>();

        #endregion

        /// <summary>A console's view: the gamers already in the session are announced first, then its own, which
        /// every other view announces too.</summary>
        private NetworkSession(Link link, IEnumerable<SignedInGamer> localGamers)
        {
            _allGamersCollection = new GamerCollection<NetworkGamer>(_allGamers);
            _localGamersCollection = new GamerCollection<LocalNetworkGamer>(_localGamers);
            _link = link;
            foreach (LocalNetworkGamer member in link.Gamers)
            {
                _events.Enqueue(() => Announce(member));
            }
            link.Views.Add(this);
            foreach (SignedInGamer signedInGamer in localGamers)
            {
                LocalNetworkGamer gamer = new LocalNetworkGamer(this, signedInGamer, (byte)link.NextId++);
                _allGamers.Add(gamer);
                _localGamers.Add(gamer);
                link.Gamers.Add(gamer);
                foreach (NetworkSession view in link.Views)
                {
                    view._events.Enqueue(() => view.Announce(gamer));
                }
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
            get { return _link.MaxGamers; }
        }

        /// <summary>This console created the session.</summary>
        public bool IsHost
        {
            get { return _link.Host == this; }
        }

        public bool IsDisposed { get; private set; }

        #endregion

        #region Events

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        #endregion

        #region Session

        /// <summary>
        /// StartGame does nothing in this stub; XNA moves the session from the Lobby to the Playing
        /// state and raises GameStarted.
        /// </summary>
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

        /// <summary>Raises the joins, leaves and end that happened since the last call, in order, then delivers
        /// the packets sent before this call.</summary>
        public void Update()
        {
            int packetCount = _packets.Count;
            while (_events.Count > 0)
            {
                _events.Dequeue()();
            }
            for (; packetCount > 0 && !IsDisposed; packetCount--)
            {
                Packet packet = _packets.Dequeue();
                NetworkGamer sender = FindGamerById(packet.SenderId);
                foreach (LocalNetworkGamer gamer in _localGamers)
                {
                    gamer.Deliver(packet.Data, sender);
                }
            }
        }

        /// <summary>A gamer is announced once: another console's gets this view's own NetworkGamer.</summary>
        private void Announce(LocalNetworkGamer member)
        {
            NetworkGamer gamer = FindGamerById(member.Id);
            if (gamer == null)
            {
                gamer = new NetworkGamer(this, member.Gamertag, member.Id);
                _allGamers.Add(gamer);
            }
            if (GamerJoined != null)
            {
                GamerJoined(this, new GamerJoinedEventArgs(gamer));
            }
        }

        private void Leave(byte gamerId)
        {
            NetworkGamer gamer = FindGamerById(gamerId);
            if (gamer != null && _allGamers.Remove(gamer) && GamerLeft != null)
            {
                GamerLeft(this, new GamerLeftEventArgs(gamer));
            }
        }

        private void End()
        {
            if (SessionEnded != null)
            {
                SessionEnded(this, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession));
            }
        }

        /// <summary>The bytes go to every view of the session, the sender's own included.</summary>
        internal void Send(byte[] data, LocalNetworkGamer sender)
        {
            // Every packet reaches every view in order whatever SendDataOptions the sender chose;
            // in XNA, packets sent without Reliable can be lost and those without InOrder can
            // arrive out of order.
            Packet packet = new Packet { SenderId = sender.Id, Data = data };
            foreach (NetworkSession view in _link.Views)
            {
                view._packets.Enqueue(packet);
            }
        }

        /// <summary>Leaves the session: the other views lose this console's gamers, or, when it hosts, the session ends.</summary>
        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            _events.Clear();
            _packets.Clear();
            _link.Views.Remove(this);
            bool hostLeft = _link.Host == this;
            if (hostLeft)
            {
                _links.Remove(_link);
            }
            foreach (LocalNetworkGamer gamer in _localGamers)
            {
                _link.Gamers.Remove(gamer);
            }
            foreach (NetworkSession view in _link.Views)
            {
                if (hostLeft)
                {
                    view._events.Enqueue(view.End);
                    continue;
                }
                foreach (LocalNetworkGamer gamer in _localGamers)
                {
                    view._events.Enqueue(() => view.Leave(gamer.Id));
                }
            }
        }

        #endregion

        #region Create, Find, Join and Invite

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback,
            object asyncState)
        {
            // This stub ignores sessionType and privateGamerSlots and builds the session before
            // BeginCreate returns; XNA uses the type to choose system link or Xbox LIVE, keeps the
            // private slots for invited gamers, and does the work asynchronously.
            Link link = new Link { MaxGamers = maxGamers, Properties = sessionProperties };
            link.Host = new NetworkSession(link, localGamers);
            _links.Add(link);
            return GamerAsyncResult.Completed(link.Host, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((GamerAsyncResult)result).End();
        }

        /// <summary>The open sessions whose properties match the search, but for those the searchers are in.</summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            // The sessionType argument is ignored here, so a system link search also lists
            // PlayerMatch sessions and the other way round; XNA searches only sessions of the
            // requested type.
            List<SignedInGamer> searchers = new List<SignedInGamer>(localGamers);
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (Link link in _links)
            {
                if (link.IsOpen && link.Properties.Matches(searchProperties) &&
                    !link.Gamers.Exists(gamer => searchers.Contains(gamer.SignedInGamer)))
                {
                    found.Add(new AvailableNetworkSession(link, searchers));
                }
            }
            return GamerAsyncResult.Completed(new AvailableNetworkSessionCollection(found), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((GamerAsyncResult)result).End();
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback,
            object asyncState)
        {
            return Join(availableSession.Link, availableSession.LocalGamers, callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)((GamerAsyncResult)result).End();
        }

        /// <summary>Joins the session that one of the gamers has accepted an invitation to.</summary>
        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback,
            object asyncState)
        {
            Link link = null;
            foreach (SignedInGamer gamer in localGamers)
            {
                if (_invites.Remove(gamer, out link))
                {
                    break;
                }
            }
            return Join(link, localGamers, callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return (NetworkSession)((GamerAsyncResult)result).End();
        }

        private static IAsyncResult Join(Link link, IEnumerable<SignedInGamer> localGamers, AsyncCallback callback,
            object asyncState)
        {
            if (link == null || !link.IsOpen)
            {
                return GamerAsyncResult.Failed(new NetworkSessionJoinException("The session cannot be joined."),
                    callback, asyncState);
            }
            return GamerAsyncResult.Completed(new NetworkSession(link, localGamers), callback, asyncState);
        }

        /// <summary>Each recipient that is a signed-in profile accepts the inviter's session at once: InviteAccepted
        /// is raised at the next Guide update.</summary>
        internal static void Invite(SignedInGamer inviter, IEnumerable<Gamer> recipients)
        {
            Link link = _links.Find(l => l.Gamers.Exists(gamer => gamer.SignedInGamer == inviter));
            if (link == null)
            {
                return;
            }
            foreach (Gamer recipient in recipients)
            {
                SignedInGamer profile = recipient as SignedInGamer;
                if (profile != null && Gamer.SignedInList.Contains(profile))
                {
                    _invites[profile] = link;
                    GamerAsyncResult.Completed(null, result =>
                    {
                        if (InviteAccepted != null)
                        {
                            InviteAccepted(null, new InviteAcceptedEventArgs(profile));
                        }
                    }, null);
                }
            }
        }

        /// <summary>A new console: no sessions, invitations or listeners from before.</summary>
        internal static void Reset()
        {
            _links.Clear();
            _invites.Clear();
            InviteAccepted = null;
        }

        #endregion
    }
}
