// Stand-in for the XNA Framework 3.1 gamer services (Xbox LIVE profiles, Windows / Xbox 360 only),
// written for this project from its callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly List<SignedInGamer> _signedIn = new List<SignedInGamer>();
        private static readonly SignedInGamerCollection _signedInGamers = new SignedInGamerCollection(_signedIn);

        private readonly string _gamertag;
        private GamerProfile _profile;

        internal Gamer(string gamertag)
        {
            _gamertag = gamertag;
        }

        public string Gamertag
        {
            get { return _gamertag; }
        }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return _signedInGamers; }
        }

        internal static List<SignedInGamer> SignedInList
        {
            get { return _signedIn; }
        }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object asyncState)
        {
            if (_profile == null)
            {
                _profile = new GamerProfile();
            }
            // Completes before returning and reuses one profile object per gamer, where XNA reads
            // the profile from Xbox LIVE. A callback still runs only at the next Guide.Update.
            return GamerAsyncResult.Completed(_profile, callback, asyncState);
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return (GamerProfile)((GamerAsyncResult)result).End();
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        private static readonly SignedInGamer[] _profiles = new SignedInGamer[4];

        private readonly PlayerIndex _playerIndex;
        private readonly GamerPrivileges _privileges = new GamerPrivileges();
        private readonly GamerPresence _presence = new GamerPresence();

        private SignedInGamer(string gamertag, PlayerIndex playerIndex)
            : base(gamertag)
        {
            _playerIndex = playerIndex;
        }

        /// <summary>The machine's profile for a controller, the same object for the whole run: the user's name,
        /// with the controller's number after it from the second on.</summary>
        internal static SignedInGamer Profile(PlayerIndex playerIndex)
        {
            int index = (int)playerIndex;
            if (_profiles[index] == null)
            {
                string name = index == 0 ? Environment.UserName : Environment.UserName + " " + (index + 1);
                _profiles[index] = new SignedInGamer(name, playerIndex);
            }
            return _profiles[index];
        }

        public PlayerIndex PlayerIndex
        {
            get { return _playerIndex; }
        }

        public bool IsGuest
        {
            // Always false, so this stub has no guest profiles, whereas XNA reports true for a
            // guest signed in alongside another gamer.
            get { return false; }
        }

        public GamerPrivileges Privileges
        {
            get { return _privileges; }
        }

        public GamerPresence Presence
        {
            get { return _presence; }
        }

        public static event EventHandler<SignedOutEventArgs> SignedOut;

        /// <summary>Signs out the profile on the controller, if any, and raises SignedOut.</summary>
        internal static void SignOut(PlayerIndex playerIndex)
        {
            SignedInGamer gamer = SignedInGamers[playerIndex];
            if (gamer != null && SignedInList.Remove(gamer) && SignedOut != null)
            {
                SignedOut(null, new SignedOutEventArgs(gamer));
            }
        }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list)
            : base(list)
        {
        }
    }

    public class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> list)
            : base(list)
        {
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in this)
                {
                    if (gamer.PlayerIndex == index)
                    {
                        return gamer;
                    }
                }
                return null;
            }
        }
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges()
        {
        }

        public bool AllowOnlineSessions
        {
            // Always true, where XNA reports the account's actual privilege.
            get { return true; }
        }
    }

    public enum GamerPresenceMode
    {
        ChallengeMode = 1,
    }

    public sealed class GamerPresence
    {
        internal GamerPresence()
        {
        }

        public GamerPresenceMode PresenceMode { get; set; }
    }

    public sealed class GamerProfile
    {
        private readonly Texture2D _gamerPicture = new Texture2D("GamerPicture", 64, 64);

        internal GamerProfile()
        {
        }

        public Texture2D GamerPicture
        {
            get { return _gamerPicture; }
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        internal SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class GamerPrivilegeException : Exception
    {
        internal GamerPrivilegeException(string message)
            : base(message)
        {
        }
    }
}
