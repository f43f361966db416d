using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using DRANOVAN.XNA.Reflection;

namespace DRANOVAN.XNA.Net
{
    /// <summary>
    /// A network message. Each packet starts with the message's type id; the ids are the positions of the
    /// Message types of the registered assemblies ordered by full name, so they agree on every peer.
    /// </summary>
    public abstract class Message
    {
        #region Type Ids

        /// <summary>
        /// -1 never equals ReflectionTools.Version, so the first UpdateTypes builds the tables.
        /// </summary>
        private static int _typesVersion = -1;
        private static List<Type> _types;
        private static Dictionary<Type, ushort> _typeIds;

        private static void UpdateTypes()
        {
            if (_typesVersion == ReflectionTools.Version)
            {
                return;
            }

            // Rebuilt whenever an assembly is registered, so ids can shift; peers must register
            // the same assemblies for ids to agree.
            _types = ReflectionTools.FindSubClasses(typeof(Message));
            _typeIds = new Dictionary<Type, ushort>();
            for (int i = 0; i < _types.Count; i++)
            {
                // For example, with types A.X and B.Y, A.X gets id 0 and B.Y gets id 1.
                _typeIds[_types[i]] = (ushort)i;
            }
            _typesVersion = ReflectionTools.Version;
        }

        #endregion

        #region Constructor

        protected Message()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The gamer a received message came from.
        /// </summary>
        public NetworkGamer Sender { get; private set; }

        public abstract SendDataOptions SendDataOptions { get; }

        #endregion

        #region Sending and Receiving

        protected abstract void RecieveData(PacketReader reader);

        protected abstract void SendData(PacketWriter writer);

        /// <summary>
        /// Sends this message to every gamer in the session, the sender included.
        /// </summary>
        protected void DoSend(LocalNetworkGamer from)
        {
            UpdateTypes();

            PacketWriter writer = new PacketWriter();
            // The id goes first; Read expects it before the message's own data.
            writer.Write(_typeIds[GetType()]);
            SendData(writer);
            from.SendData(writer, SendDataOptions);
        }

        /// <summary>
        /// Reads the next message of a packet; null when its type id is unknown.
        /// </summary>
        internal static Message Read(PacketReader reader, NetworkGamer sender)
        {
            UpdateTypes();

            ushort id = reader.ReadUInt16();
            // An id beyond the known types yields null.
            if (id >= _types.Count)
            {
                return null;
            }

            // nonPublic true lets message types keep private constructors, as
            // AvatarDescriptionMessage does.
            Message message = (Message)Activator.CreateInstance(_types[id], true);
            message.Sender = sender;
            message.RecieveData(reader);
            return message;
        }

        #endregion
    }
}
