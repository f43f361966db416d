/*
 * Runs the paintball game as one game object. It drives the start and menu screens, checks sign-in
 * and storage, and finds, joins or hosts a network session. It then runs rounds in which players,
 * power-ups and target dummies are kept in step through network messages. Control flows from the
 * start screen through StartPressed into the main menu, from a menu choice through JoinGame into a
 * session search, join retries or hosting, and from OnJoinGameEnd into the in-game screen group.
 * During play, OnMessage applies incoming messages to the PlayerEntity kept for each gamer in
 * _netPlayers, and the host creates power-ups and replaces consumed items. Guide dialogs that
 * cannot open while the Guide is visible are parked in _pendingMessage and run later from Update,
 * while stats and high scores are encrypted and saved on a worker thread and read back when the
 * player starts.
 */
namespace DRANOVAN.XNA.Games.AvatarPaintBall
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Net;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Storage;

    using DRANOVAN.XNA.Drawing.UI;
    using DRANOVAN.XNA.Drawing.UI.Controls;
    using DRANOVAN.XNA.Drawing;
    using DRANOVAN.XNA.Audio;
    using DRANOVAN.XNA.Avatars;
    using DRANOVAN.XNA.Collections;


    using DRANOVAN.XNA.Games.AvatarPaintBall.Screens;
    using DRANOVAN.XNA.Games.AvatarPaintBall.Actions;
    using DRANOVAN.XNA.Games.AvatarPaintBall.GameModes;
    using DRANOVAN.XNA.Games.AvatarPaintBall.Network.Messages;
    using DRANOVAN.XNA.Games.AvatarPaintBall.Powerups;

    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Collections.Generic;

    using Enumerable = System.Linq.Enumerable;

    using DRANOVAN.XNA.Security;

    using Screen = DRANOVAN.XNA.Drawing.UI.Screen;
    using DRANOVAN.XNA.Avatars.Actions;


    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class AvatarPaintballGame : DRANOVANGame
    {

        #region Definitions/Enums.
        /// <summary>
        /// Caps the session size passed to base.BeginHostGame; _paintColors holds sixteen entries,
        /// as many as this, so GetPaintColor can give each player its own color.
        /// </summary>
        private const int MaxPlayers = 16;
        /// <summary>
        /// Number of power-ups the host creates in StartRound; each one reported consumed is
        /// replaced by the host in OnMessage.
        /// </summary>
        public const int TotalPowerUps = 30;
        /// <summary>
        /// Number of target dummies SpawnDummies creates for a player who is alone in the session.
        /// </summary>
        public const int TotalDummies = 15;
        /// <summary>
        /// Size of _spawnPoints; GenerateSpawnPoints fills every slot with a point at least 10
        /// units from all the others (squared distance 100).
        /// </summary>
        public const int SpawnPointTotal = 50;
        /// <summary>
        /// Size of _powerUpSpawnPoints, the positions shared by power-ups and dummies, each at
        /// least 5 units from the others (squared distance 25).
        /// </summary>
        public const int PowerUpSpawnPointTotal = 200;
        /// <summary>
        /// Packs four character codes into one int, one per byte, written first in the save file;
        /// LoadPlayerData rejects any file whose first Int32 differs.
        /// </summary>
        private const int FileIdent = ( 'D' << 24 ) + ( 'S' << 16 ) + ( 'T' << 8 ) + 'R';
        /// <summary>
        /// Second header field of the save file; LoadPlayerData throws, and so keeps its defaults,
        /// when the stored value is not exactly this one.
        /// </summary>
        private const int FileVersion = 1;

        /// <summary>
        /// Signature shared by the Show... dialog methods, so any of them can be parked in
        /// _pendingMessage and called later with the selected player.
        /// </summary>
        private delegate void ShowMessageCommand( PlayerIndex player );

        /// <summary>
        /// Values double as the IDs of the main menu ButtonControls built in LoadContent, and
        /// _mainMenu_MenuItemSelected casts the chosen control's ID back to this type, so IDs and
        /// values must stay in step.
        /// </summary>
        public enum MainMenuItems
        {
            PracticeOffline = 0,
            PlayOnline = 1,
            Controls = 2,
            Purchase = 3,
            Highscores = 4
        }

        /// <summary>
        /// Tracks where the find, join or host sequence stands; Canceling is set from the join
        /// screen and acted on only when the pending asynchronous step completes.
        /// </summary>
        private enum NetworkConnectionState
        {
            Idle,
            Canceling,
            Finding,
            Joining,
            Hosting,
            JoiningInvited,
            Playing
        }

        /// <summary>
        /// Indexes into NetworkSessionProperties; JoinGame sets both so hosted sessions carry them
        /// and session searches filter on them.
        /// </summary>
        private enum NetProperties
        {
            Version,
            GameType
        }

        /// <summary>
        /// Holds one connect attempt from JoinGame until the game starts or the attempt ends: the
        /// found sessions, the queue still to try, and the retry count and start time that
        /// OnJoinGameEnd uses to decide when to stop joining and host instead.
        /// </summary>
        private class NetworkConnectInfo:IDisposable
        {
            public AvailableNetworkSessionCollection SessionCollection;
            public int Retries;
            public NetworkSessionType SessionType;
            public bool AllowOnline;
            public bool JoinInvited;
            public DateTime StartTime;
            public Queue<AvailableNetworkSession> NetworkSessions = new Queue<AvailableNetworkSession>();
            public NetworkSessionProperties Properties = new NetworkSessionProperties();

            private bool disposed;

            public NetworkConnectInfo()
            {
            }

            /// <summary>
            /// The finalizer disposes the session collection if Dispose was never called.
            /// </summary>
            ~NetworkConnectInfo()
            {
                if ( !disposed )
                {
                    this.Dispose();
                }
            }

            #region IDisposable Members

            /// <summary>
            /// Once the collection is disposed, further calls do nothing; with no collection yet,
            /// nothing is disposed and disposed stays false.
            /// </summary>
            public void Dispose()
            {
                if ( !disposed && this.SessionCollection != null )
                {
                    this.SessionCollection.Dispose();
                    disposed = true;
                }
            }

            #endregion
        }
        #endregion

        #region Fields

        /// <summary>
        /// Changed by the join screen's input handler, JoinGame, TryNextSession, BeginHostGame and
        /// the completion handlers; EndCurrentGame puts it back to Idle.
        /// </summary>
        NetworkConnectionState CurrentNetworkState = NetworkConnectionState.Idle;

        
        /// <summary>
        /// State of the current game. Playing, round end/start, etc.
        /// </summary>
        public GameState CurrentGameState;

        /// <summary>
        /// Only read in Draw, where a true value skips the avatar visibility check.
        /// </summary>
        public bool IsBaned = false;
        /// <summary>
        /// StartPressed resets it, so Draw tests visibility once for each new PlayerEntity, after
        /// that entity has loaded.
        /// </summary>
        public bool IsAvatarChecked = false;
        /// <summary>
        /// Set in the constructor; code such as SpawnDummies and LoadPlayerData reaches the running
        /// game through it.
        /// </summary>
        public static AvatarPaintballGame Instance = null;

        /// <summary>
        /// When false, SendAvatarDescription sends nothing, so other players never get this
        /// avatar's description.
        /// </summary>
        public bool IsAvatarVisible = true;

        public Random _rand = new Random();

        public AvatarAnimationManager _avatarAnimations = null;

        public PlayerEntity _player = null;

        public Environment _environment = null;

        public List<Model> _gunModels = new List<Model>();

        public List<Model> _powerUpModels = new List<Model>();

        /// <summary>
        /// Maps each gamer in the session to its entity, with the local gamer mapped to _player;
        /// OnMessage drops any message whose sender has no entry here.
        /// </summary>
        public Dictionary<NetworkGamer, PlayerEntity> _netPlayers = new Dictionary<NetworkGamer, PlayerEntity>();

        public Model _shadowModel = null;
        public Model _praxisModel = null;
        public Model _shieldBubbleModel = null;

        public DRANOVAN.XNA.Drawing.UI.SceneScreen _gameScreen = new DRANOVAN.XNA.Drawing.UI.SceneScreen( true, false );
        public MenuScreen _mainMenu = new MenuScreen( false );
        public SinglePlayerStartScreen _startScreen = new SinglePlayerStartScreen( false );
        public JoinScreen _joinScreen = null;

        public LookAtCamera _overheadCamera = new LookAtCamera();

        public AudioListener Listener = new AudioListener();

        public SpriteBatch _spriteBatch;
        public SpriteFont _gameFont;
        public SpriteFont _consoleFont;
        public SpriteFont _UIFont;

        public GameMode _gameMode = null;

        public InGameUI _gameUI = null;

        // Sounds
        public Cue _ambient = null;
        public Cue _heartBeat = null;
        public Cue _musicCue = null;

        /// <summary>
        /// Filled once by GenerateSpawnPoints during content loading; player spawns pick from these
        /// at random.
        /// </summary>
        public Vector3[] _spawnPoints = new Vector3[SpawnPointTotal];
        public Vector3[] _powerUpSpawnPoints = new Vector3[PowerUpSpawnPointTotal];

        /// <summary>
        /// Set when play starts in trial mode; after a purchase, Update stamps the purchase time
        /// while it stays set, and _gameScreen_Updating upgrades the gun and clears it during play.
        /// </summary>
        public bool _startInTrial = false;

        public Screen _upSellScreen = null;
        public Screen _adScreen = null;
        public Screen _controlsScreen = null;

        /// <summary>
        /// Order matters: GetPaintColor hands out the first entry not already used by a player.
        /// </summary>
        public Color[] _paintColors = new Color[16] 
        {
            Color.Lime,
            Color.Magenta,
            Color.Yellow,
            Color.Cyan,
            Color.Blue,
            Color.Red,
            Color.Purple,
            Color.HotPink,
            Color.YellowGreen,
            Color.Olive,
            Color.OrangeRed,
            Color.White,
            Color.Gray,
            Color.SeaGreen,
            Color.Gold,
            Color.Black
        };

        /// <summary>
        /// Set by the main menu choice; SpawnDummies reads it to pick the on-screen message.
        /// </summary>
        public bool PracticeMode = false;

        public HighScoreManager HighScores = new HighScoreManager();

        public Texture2D _startImage = null;

        public Texture2D _menuLogo = null;

        public MenuBackgroundScreen _menuBack = null;

        /// <summary>
        /// Countdown until the avatar description is sent, where zero means nothing is pending;
        /// SendDelayedAvatarDescription arms it and _gameScreen_Updating counts it down.
        /// </summary>
        private TimeSpan _sendAvatarDescTimer = TimeSpan.Zero;
        /// <summary>
        /// Same countdown scheme for high scores, armed by SendDelayedHighScores.
        /// </summary>
        private TimeSpan _sendHighScoresDescTimer = TimeSpan.Zero;

        public ScreenGroup _menuGroup = null;

        private ScreenGroup _gameGroup = null;

        /// <summary>
        /// Non-null only while a find, join or host attempt is running; it is disposed and cleared
        /// when that attempt ends.
        /// </summary>
        private NetworkConnectInfo _currentConnectInfo = null;
        /// <summary>
        /// Holds at most one deferred dialog; a later deferral replaces one that has not yet run.
        /// </summary>
        private ShowMessageCommand _pendingMessage = null;

        private ButtonControl playOnlineControl;
        private ButtonControl highSchoresControl;
        private ButtonControl purchaseControl;

        #endregion

        /// <summary>
        /// Adds the gamer services component, which the Guide and sign-in calls rely on, and wires
        /// the screen events; screens that need loaded fonts are built later in LoadContent.
        /// </summary>
        public AvatarPaintballGame():base( DRANOVANGame.ScreenModes.Widescreen )
        {
            DRANOVANGame.PauseDuringGuide = false;
            AvatarPaintballGame.Instance = this;

            Components.Add( new GamerServicesComponent( this ) );

            _startScreen.OnStartPressed += this._startScreen_OnStartPressed;
            _startScreen.BeforeDraw += this._startScreen_Drawing;

            _gameScreen.ProcessingPlayerInput += this._gameScreen_ProcessingPlayerInput;
            _gameScreen.BackgroundColor = Color.CornflowerBlue;

            _gameScreen.Updating += this._gameScreen_Updating;

            _mainMenu.MenuItemSelected += this._mainMenu_MenuItemSelected;
            _mainMenu.Updating += this._mainMenu_Updating;
            _mainMenu.DeActivated += this._mainMenu_DeActivated;
        }

        /// <summary>
        /// Tests the local avatar's visibility against the graphics device once the player has
        /// loaded, and keeps the result until StartPressed resets the check.
        /// </summary>
        protected override void Draw( GameTime gameTime )
        {
            if ( !IsBaned && !IsAvatarChecked && _player != null && _player.IsLoaded )
            {
                IsAvatarVisible = _player.IsVisibleAvatar( GraphicsDevice );
                IsAvatarChecked = true;
            }

            base.Draw( gameTime );
        }

        /// <summary>
        /// Only flags the cancel; OnEndFind or OnJoinGameEnd acts on it when the pending
        /// asynchronous call returns, leaving the session and popping the join screen.
        /// </summary>
        void _joinScreen_ProcessingPlayerInput( object sender, DRANOVAN.XNA.Input.ControllerInputEventArgs e )
        {
            GamePadButtons buttons = e.Controller.PressedButtons;
            if ( buttons.B == ButtonState.Pressed || e.Controller.PressedButtons.Back == ButtonState.Pressed )
            {
                CurrentNetworkState = NetworkConnectionState.Canceling;
            }
        }

        /// <summary>
        /// Only a sign-out on the selected controller matters: any session is left, the game screen
        /// is popped if it is on top, and the menu group is unwound back to the start screen.
        /// </summary>
        protected override void OnPlayerSignedOut( SignedInGamer gamer )
        {
            if ( _startScreen.SelectedPlayer == gamer.PlayerIndex )
            {
                if ( CurrentNetworkSession != null )
                {
                    EndCurrentGame();
                }

                if ( ScreenManager.CurrentScreen == _gameScreen )
                    ScreenManager.PopScreen();

                while ( _menuGroup.CurrentScreen != _startScreen )
                    _menuGroup.PopScreen();
            }
        }

        void _mainMenu_Updating( object sender, DRANOVAN.XNA.Drawing.UpdateEventArgs e )
        {
            // Handles an invite that StartPressed could not finish at once because sign-in or
            // storage selection was still pending; once the menu updates, the same trial and
            // privilege checks as in NetworkSession_InviteAccepted choose between a warning and
            // joining.
            if ( inviteGamer != null )
            {
                inviteGamer = null;
                if ( Guide.IsTrialMode )
                {
                    ShowTrialWarning( _startScreen.SelectedPlayer );
                }
                else if ( !this.SignedInGamer.Privileges.AllowOnlineSessions || this.SignedInGamer.IsGuest )
                {
                    ShowLiveWarning( _startScreen.SelectedPlayer );
                }
                else
                {
                    JoinGame( true, true );
                }
            }

            // In the full game the purchase button is removed once, Top Players is restored, and
            // Play Online is grayed only when the gamer cannot play online; in trial mode both are
            // grayed. Gray items still raise MenuItemSelected, whose handler shows the warnings.
            if ( !Guide.IsTrialMode )
            {
                if ( purchaseControl != null )
                {
                    _mainMenu.Controls.Remove( purchaseControl );
                    purchaseControl = null;
                }

                highSchoresControl.Color = Color.White;
                highSchoresControl.Text = "Top Players";

                // Check to see if we can play online.
                if ( SignedInGamer != null && SignedInGamer.Privileges.AllowOnlineSessions && !SignedInGamer.IsGuest )
                {
                    playOnlineControl.Color = Color.White;
                }
                else
                {
                    playOnlineControl.Color = Color.Gray;
                }
            }
            else
            {
                playOnlineControl.Color = Color.Gray;
                highSchoresControl.Color = Color.Gray;
            }

            // Adds time spent on the menu to the saved stats.
            _player.Stats.TimeInMenu += e.GameTime.ElapsedGameTime;
        }

        /// <summary>
        /// Clears the storage choice when the main menu raises DeActivated, so StartPressed asks
        /// for a device again next time.
        /// </summary>
        void _mainMenu_DeActivated( object sender, EventArgs e )
        {
            NoStorage = false;
            _storageDevice = null;
        }

        void _gameScreen_Updating( object sender, DRANOVAN.XNA.Drawing.UpdateEventArgs e )
        {
            // Runs once after a trial player buys the game during a round; clearing the flag stops
            // the upgrade and messages from repeating.
            if ( !Guide.IsTrialMode && _startInTrial && CurrentGameState is PlayingState )
            {
                _gameUI.ShowScreenMessage( "Thank you for purchasing" );
                _gameUI.ShowScreenMessage2( "Gun Upgraded" );
                _player.Gun.SetupGun( Gun.GunTypes.Improved );
                _startInTrial = false;
            }

            // Play time is split into trial and full time in the saved stats.
            if ( Guide.IsTrialMode )
            {
                _player.Stats.TimeInTrial += e.GameTime.ElapsedGameTime;
            }
            else
            {
                _player.Stats.TimeInFull += e.GameTime.ElapsedGameTime;
            }

            if ( CurrentGameState != null )
            {
                CurrentGameState.Update( e.GameTime );

                if ( CurrentNetworkSession != null )
                {
                    // In ReviewState the timer is set to zero, which the test below treats as
                    // expired, so a pending send goes out at once. Otherwise it counts down; an
                    // armed value of 1.1 s sends after about 66 frames at 60 frames per second.
                    if ( _sendAvatarDescTimer > TimeSpan.Zero )
                    {
                        if ( CurrentGameState is ReviewState )
                        {
                            _sendAvatarDescTimer = TimeSpan.Zero;
                        }
                        else
                        {
                            _sendAvatarDescTimer -= e.GameTime.ElapsedGameTime;
                        }

                        if ( _sendAvatarDescTimer <= TimeSpan.Zero )
                        {
                            _sendAvatarDescTimer = TimeSpan.Zero;
                            SendAvatarDescription();
                        }
                    }

                    // Same rule as the avatar countdown above.
                    if ( _sendHighScoresDescTimer > TimeSpan.Zero )
                    {
                        if ( CurrentGameState is ReviewState )
                        {
                            _sendHighScoresDescTimer = TimeSpan.Zero;
                        }
                        else
                        {
                            _sendHighScoresDescTimer -= e.GameTime.ElapsedGameTime;
                        }

                        if ( _sendHighScoresDescTimer <= TimeSpan.Zero )
                        {
                            _sendHighScoresDescTimer = TimeSpan.Zero;
                            SendHighScores();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True while the in-game screen group is the top screen.
        /// </summary>
        bool InGame
        {
            get
            {
                return ScreenManager.CurrentScreen == _gameGroup;
            }
        }

        private void BeginHostGame()
        {
            // Gamers without online privileges, and guests, host a system link session instead of
            // the chosen type.
            if ( !_player.SignedInGamer.Privileges.AllowOnlineSessions || this.SignedInGamer.IsGuest )
            {
                _currentConnectInfo.SessionType = NetworkSessionType.SystemLink;
            }

            CurrentNetworkState = NetworkConnectionState.Hosting;
            // The selected player is the only local gamer, and the session allows MaxPlayers
            // gamers; OnEndHostGame runs when hosting completes.
            base.BeginHostGame( _currentConnectInfo.SessionType, _currentConnectInfo.Properties, new SignedInGamer[1] { _player.SignedInGamer }, MaxPlayers );
        }

        protected override void OnEndHostGame( bool success )
        {
            // On success, OnJoinGameEnd builds the game screens and disposes the connect info
            // before the session is started; on failure the join screen is popped.
            base.OnEndHostGame( success );

            if ( success )
            {
                this.OnJoinGameEnd( success );

                // A cancel or a failed start has already left the session.
                if ( CurrentNetworkSession != null )
                {
                    CurrentNetworkSession.StartGame();
                }
            }
            else if ( this._menuGroup.CurrentScreen == _joinScreen )
            {
                _menuGroup.PopScreen();
            }

            // The null check covers the success path, where OnJoinGameEnd has already cleared the
            // connect info.
            if ( _currentConnectInfo != null )
            {
                _currentConnectInfo.Dispose();
                _currentConnectInfo = null;
            }
        }

        void TryNextSession()
        {
            // With no sessions left to try it falls back to hosting; otherwise each attempt takes
            // one queued session and counts a retry.
            if ( _currentConnectInfo.NetworkSessions.Count == 0 )
            {
                BeginHostGame();
            }
            else
            {
                _currentConnectInfo.Retries++;
                var tryNetSession = _currentConnectInfo.NetworkSessions.Dequeue();
                CurrentNetworkState = NetworkConnectionState.Joining;
                base.BeginJoinGame( tryNetSession );
            }
        }

        protected override void OnJoinGameEnd( bool success )
        {
            // Called when a join completes, and after a successful host. A cancel requested in the
            // meantime leaves the session and returns to the menu.
            if ( CurrentNetworkState == NetworkConnectionState.Canceling )
            {
                EndCurrentGame();
                if ( _menuGroup.CurrentScreen == _joinScreen )
                {
                    _menuGroup.PopScreen();
                }

                CurrentNetworkState = NetworkConnectionState.Idle;
            }
            else
            {
                try
                {
                    if ( success )
                    {
                        // A success stops the theme music and builds the game.
                        CurrentNetworkState = NetworkConnectionState.Playing;

                        if ( _musicCue.IsPlaying )
                        {
                            _musicCue.Stop( AudioStopOptions.Immediate );
                        }

                        // The scene is reset to only the environment; player entities are added
                        // later by StartRound or OnGamerJoined.
                        _gameScreen.Scene.Children.Clear();
                        _gameScreen.Scene.Children.Add( _environment );
                        _gameScreen.Scene.ActiveCamera = _overheadCamera;

                        // Play opens in ReviewState; PlayingState is entered through StartRound.
                        CurrentGameState = new ReviewState( this );

                        _player.SignedInGamer.Presence.PresenceMode = GamerPresenceMode.ChallengeMode;

                        _gameMode = new DeathMatchGameMode();

                        _gameUI = new InGameUI( this, _UIFont, _consoleFont );

                        _gameUI.SelectedPlayer = this._startScreen.SelectedPlayer;

                        // A new group is built for each game, with the UI pushed after the game
                        // screen, and the group replaces the join screen as the pushed screen.
                        _gameGroup = new ScreenGroup( true, false );
                        _gameGroup.PushScreen( _gameScreen );
                        _gameGroup.PushScreen( _gameUI );

                        if ( _menuGroup.CurrentScreen == _joinScreen )
                        {
                            _menuGroup.PopScreen();
                        }

                        ScreenManager.PushScreen( _gameGroup );

                        _currentConnectInfo.Dispose();
                        _currentConnectInfo = null;
                    }
                    else
                    {
                        // A failed join tries the next session until the retry count exceeds three
                        // or ten seconds have passed, then hosts. Example: after the fourth failed
                        // join Retries is 4, so hosting begins even if sessions remain; with
                        // Retries at 2 but 12 seconds gone, hosting begins too.
                        var waitTime = DateTime.Now - _currentConnectInfo.StartTime;

                        if ( _currentConnectInfo.Retries > 3 || waitTime > TimeSpan.FromSeconds( 10 ) )
                        {
                            BeginHostGame();
                        }
                        else
                        {
                            TryNextSession();
                        }
                    }
                }
                catch ( Exception )
                {
                    // Any exception while building the game leaves the session, pops the join
                    // screen and returns to Idle.
                    EndCurrentGame();

                    if ( _menuGroup.CurrentScreen == _joinScreen )
                    {
                        _menuGroup.PopScreen();
                    }

                    CurrentNetworkState = NetworkConnectionState.Idle;
                }
            }
        }

        private void OnEndFind( IAsyncResult result )
        {
            try
            {
                // Completion callback for NetworkSession.BeginFind; a search that throws is
                // handled the same way as a cancel.
                _currentConnectInfo.SessionCollection = NetworkSession.EndFind( result );
            }
            catch ( Exception )
            {
                // A failed search ends as a cancelled one does.
                CurrentNetworkState = NetworkConnectionState.Canceling;
            }
            if ( CurrentNetworkState == NetworkConnectionState.Canceling )
            {
                CurrentNetworkState = NetworkConnectionState.Idle;
                if ( _menuGroup.CurrentScreen == _joinScreen )
                {
                    _menuGroup.PopScreen();
                }

                _currentConnectInfo.Dispose();
                _currentConnectInfo = null;
            }
            else
            {
                // The found sessions are put through Randomize and queued, and TryNextSession
                // starts the first join; an empty result goes straight to hosting.
                var availableSessions = new List<AvailableNetworkSession>( _currentConnectInfo.SessionCollection );

                availableSessions.Randomize();

                _currentConnectInfo.NetworkSessions = new Queue<AvailableNetworkSession>( availableSessions );

                TryNextSession();
            }
        }

        private void JoinGame( bool allowOnline, bool joinInvited )
        {
            inviteGamer = null;

            // Starts a connect attempt. Sessions are player-match unless online play is not
            // allowed, in which case system link is used and hosting begins directly.
            _currentConnectInfo = new NetworkConnectInfo();
            _currentConnectInfo.AllowOnline = allowOnline;
            _currentConnectInfo.JoinInvited = joinInvited;
            _currentConnectInfo.StartTime = DateTime.Now;
            _currentConnectInfo.SessionType = NetworkSessionType.PlayerMatch;

            var gamer = _player.SignedInGamer;

            if ( !_currentConnectInfo.AllowOnline || !gamer.Privileges.AllowOnlineSessions || SignedInGamer.IsGuest )
            {
                // allowOnline is lowered here so the branch below hosts a system link session even
                // if the caller asked for online play.
                allowOnline = false;
                _currentConnectInfo.SessionType = NetworkSessionType.SystemLink;
            }

            _currentConnectInfo.Properties = new NetworkSessionProperties();
            // Hosted sessions carry these values and BeginFind matches on them, so only sessions
            // with the same values are found.
            _currentConnectInfo.Properties[( int )NetProperties.Version] = 5;
            _currentConnectInfo.Properties[( int )NetProperties.GameType] = 0;

            _player.Points = 0;

            var localGamer = new SignedInGamer[] { _player.SignedInGamer };

            // An accepted invite joins the invited game; otherwise existing sessions are searched
            // first.
            if ( allowOnline && joinInvited )
            {
                CurrentNetworkState = NetworkConnectionState.JoiningInvited;
                _menuGroup.PushScreen( _joinScreen );
                base.BeginJoinInvitedGame( localGamer );
            }
            else
            {
                if ( allowOnline )
                {
                    _menuGroup.PushScreen( _joinScreen );
                    // A session still held from an earlier attempt is disposed before a new search
                    // begins.
                    if ( CurrentNetworkState != NetworkConnectionState.Idle && CurrentNetworkSession != null && !CurrentNetworkSession.IsDisposed )
                    {
                        CurrentNetworkSession.Dispose();
                    }

                    CurrentNetworkState = NetworkConnectionState.Finding;
                    NetworkSession.BeginFind( _currentConnectInfo.SessionType, localGamer, _currentConnectInfo.Properties, OnEndFind, _currentConnectInfo );
                }
                else
                {
                    BeginHostGame();
                }
            }
        }

        void _mainMenu_MenuItemSelected( object sender, SelectedControlArgs e )
        {
            // Practice goes straight to JoinGame with online play disallowed, so it always hosts a
            // system link session; Play Online and Top Players must first pass the trial and
            // privilege checks.
            MainMenuItems item = ( MainMenuItems )e.Control.ID;
            switch ( item )
            {
                case MainMenuItems.PracticeOffline:
                    PracticeMode = true;
                    JoinGame( false, false );
                    break;
                case MainMenuItems.PlayOnline:
                    {
                        PracticeMode = false;
                        if ( Guide.IsTrialMode )
                        {
                            ShowTrialWarning( _startScreen.SelectedPlayer );
                        }
                        else if ( !this.SignedInGamer.Privileges.AllowOnlineSessions || this.SignedInGamer.IsGuest )
                        {
                            ShowLiveWarning( _startScreen.SelectedPlayer );
                        }
                        else
                        {
                            JoinGame( true, false );
                        }
                    }
                    break;
                case MainMenuItems.Highscores:
                    {
                        if ( Guide.IsTrialMode )
                        {
                            ShowTrialWarning( _startScreen.SelectedPlayer );
                        }
                        else
                        {
                            var highscores = new HighScoresScreen( this );
                            highscores.SelectedPlayer = _startScreen.SelectedPlayer;
                            _menuGroup.PushScreen( highscores );
                        }
                    }
                    break;
                case MainMenuItems.Controls:
                    _menuGroup.PushScreen( _controlsScreen );
                    break;
                case MainMenuItems.Purchase:
                    base.ShowMarketPlace( _startScreen.SelectedPlayer );
                    break;
            }
        }

        /// <summary>
        /// The current game round has ended.
        /// </summary>
        public void EndRound()
        {
            // Switches to review, then picks the winner: the first gamer, in AllGamers order, with
            // strictly the highest positive points. With every score at zero there is no winner,
            // the overhead camera is used and the local player plays a defeat animation.
            CurrentGameState = new ReviewState( this );

            PlayerEntity winner = null;
            var highScore = 0;

            _player.IsActive = false;

            var stats = new List<PlayerStats>();
            foreach ( NetworkGamer gamer in CurrentNetworkSession.AllGamers )
            {
                PlayerEntity pl;
                if(  _netPlayers.TryGetValue( gamer, out pl ))
                {
                    pl.ClearPowerUps();
                    stats.Add( pl.Stats );

                    if ( pl.Points > highScore )
                    {
                        highScore = pl.Points;
                        winner = pl;
                    }
                }
            }

            if ( winner != null )
            {
                winner.ShowStars( true );
            }

            // This round's stats are merged into the high scores and broadcast; SavePlayerData at
            // the end writes them to storage.
            HighScores.UpdateScores(stats);
            SendHighScores();

            // _rand.Next(4) returns 0 to 3, so the switch always replaces this starting value with
            // one of four win or defeat animations.
            var id = AnimationID.Win4;

            if ( winner == _player )
            {
                switch ( _rand.Next(4) )
                {
                    case 0:
                        id = AnimationID.Win1;
                        break;
                    case 1:
                        id = AnimationID.Win2;
                        break;
                    case 2:
                        id = AnimationID.Win3;
                        break;
                    case 3:
                        id = AnimationID.Win4;
                        break;
                }
            }
            else
            {
                switch ( _rand.Next(4) )
                {
                    case 0:
                        id = AnimationID.Defeat1;
                        break;
                    case 1:
                        id = AnimationID.Defeat2;
                        break;
                    case 2:
                        id = AnimationID.Defeat5;
                        break;
                    case 3:
                        id = AnimationID.Defeat6;
                        break;
                }
            }

            // Queued actions and motion are cleared so the animation plays in place.
            var act = new PlayAnimationAction( id, true, true );
            _player.ResetActions();
            _player.AnimationSpeed = 1.0f;
            _player.LocalVelocity = Vector3.Zero;
            _player.ActionQueue.Enqueue( act );

            if ( winner == null )
            {
                _gameScreen.Scene.ActiveCamera = _overheadCamera;
            }
            else
            {
                SoundManager.Instance.PlayInstance( "Applause" );
                _gameScreen.Scene.ActiveCamera = winner.CameraFront;
            }

            RemoveGameItems();

            SavePlayerData();
        }

        private void RemoveGameItems()
        {
            // Detaches every power-up and dummy from the scene and empties the shared item table;
            // used at round end and when leaving a game.
            foreach ( var item in _environment._gameItems )
            {
                item.Value.RemoveFromParent();
            }
            _environment._gameItems.Clear();
        }

        /// <summary>
        /// Start the next
        /// </summary>
        public void StartRound()
        {
            // Records whether this round began in trial mode, so a purchase during play can be
            // noticed by _gameScreen_Updating.
            if ( Guide.IsTrialMode )
            {
                _startInTrial = true;
            }

            CurrentGameState = new PlayingState( this );

            _gameMode = new DeathMatchGameMode();

            if ( _heartBeat != null && _heartBeat.IsPlaying )
            {
                _heartBeat.Stop( AudioStopOptions.Immediate );
            }

            // Local scores are reset and broadcast with SendScore before the other entities are
            // reset.
            _player.Points = 0;
            _player.Stats.Kills = 0;
            _player.Stats.GamesPlayed++;
            _player.Stats.LastGameTime = DateTime.UtcNow;
            _player.Gun.Ammo = _player.Gun.MaxAmmo;

            SendScore();

            _player.IsActive = true;
            _player.ResetActions();

            // Each gamer with an entity loses stars, points, kills and power-ups and is added to
            // the scene if absent. The local gamer's entity becomes _player, announces its current
            // place with a teleport message and takes the camera.
            foreach ( NetworkGamer gamer in CurrentNetworkSession.AllGamers )
            {
                PlayerEntity pl;
                if ( _netPlayers.TryGetValue( gamer, out pl ) )
                {
                    pl.ShowStars( false );

                    pl.Points = 0;
                    pl.Stats.Kills = 0;
                    pl.ClearPowerUps();

                    if ( !_gameScreen.Scene.Children.Contains( pl ) )
                    {
                        _gameScreen.Scene.Children.Add( pl );
                    }


                    if ( gamer.IsLocal )
                    {
                        _player = pl;

                        TeleportToRandomSpawn( pl, false, true );
                        _gameScreen.Scene.ActiveCamera = pl.ActiveCamera;
                    }
                }
            }

            if ( _player.Gamer.IsHost )
            {
                // Only the host creates the round's power-ups; other players learn of them through
                // ItemCreatedMessage.
                for ( int x = 0; x < TotalPowerUps; x++ )
                {
                    CreatePowerUp();
                }
            }

            // A host alone in the session gets dummies to shoot.
            if ( this.CurrentNetworkSession.IsHost && this.CurrentNetworkSession.AllGamers.Count == 1 )
            {
                SpawnDummies();
            }
        }

        private void _startScreen_Drawing( object sender, DRANOVAN.XNA.Drawing.DrawEventArgs e )
        {
            // Scales the start image by the viewport height over 1080 and centers it across.
            // Example: a 720-line viewport gives a scale of about 0.667, so a 1920-wide image is
            // drawn 1280 wide at x = (viewport width − 1280) / 2.
            Viewport vp = e.Device.Viewport;
            Rectangle safeArea = vp.TitleSafeArea;

            _spriteBatch.Begin();

            float scale = vp.Height / 1080f;
            int width = ( int )( scale * _startImage.Width );
            int x = ( vp.Width - width ) / 2;
            _spriteBatch.Draw( _startImage, new Rectangle( x, 0, width, ( int )( _startImage.Height * scale ) ), Color.White );

            DRANOVAN.XNA.Drawing.DrawingTools.DrawOutlinedText
            (
                _spriteBatch,
                _consoleFont,
                "Version 1.5",
                new Vector2( safeArea.Left, safeArea.Top ),
                Color.White,
                Color.Black, 1
            );

            _spriteBatch.End();
        }

        private void GoldAccountChoice( IAsyncResult result )
        {
            // Button 0 opens sign-in for the player stored as the async state; button 1, or a box
            // closed without a choice, does nothing.
            switch ( Guide.EndShowMessageBox( result ) )
            {
                // Log In Now
                case 0:
                    ShowSignIn( ( PlayerIndex )result.AsyncState );
                    break;
                // Continue without online features
                case 1:
                    break;
            }
        }

        protected override void Update( GameTime gameTime )
        {
            base.Update( gameTime );

            // Rewritten every frame while the flag stays set after a purchase, so it keeps the
            // latest time until the in-game upgrade or a new start clears the flag.
            if ( this._startInTrial && !Guide.IsTrialMode && _player != null )
            {
                _player.Stats.TimeOfPurchase = DateTime.UtcNow;
            }

            // Runs a deferred dialog once the Guide has closed; the slot is cleared before the
            // call so the dialog can defer itself again.
            if ( !Guide.IsVisible && _pendingMessage != null )
            {
                var cmd = _pendingMessage;
                _pendingMessage = null;
                cmd( _startScreen.SelectedPlayer );
            }
        }

        /// <summary>
        /// A non-storage device selection was made
        /// </summary>
        /// <param name="result"></param>
        private void NoStorageResult( IAsyncResult result )
        {
            // Yes accepts playing without storage and resumes StartPressed; No reopens the device
            // selector.
            var playerIndex = ( PlayerIndex )result.AsyncState;
            switch ( Guide.EndShowMessageBox( result ) )
            {
                // Yes, continue without storage
                case 0:
                    NoStorage = true;
                    StartPressed( playerIndex );
                    break;
                // No
                case 1:
                    SelectStorage( playerIndex );
                    break;
            }
        }

        /// <summary>
        /// A storage device selection was made.
        /// </summary>
        /// <param name="result"></param>
        private void StorageSelected( IAsyncResult result )
        {
            var playerIndex = ( PlayerIndex )result.AsyncState;
            // A selector closed without a choice returns null and leads to the no-storage warning;
            // a chosen device lets StartPressed continue.
            _storageDevice = Guide.EndShowStorageDeviceSelector( result );

            if ( _storageDevice == null )
            {
                ShowStorageWarning( playerIndex );
            }
            else
            {
                StartPressed( playerIndex );
            }
        }

        private void ShowStorageWarning( PlayerIndex player )
        {
            // Same deferral pattern as the other Show methods: if the Guide is open, the method
            // parks itself for Update to retry. The default button is No.
            if ( Guide.IsVisible )
            {
                _pendingMessage = ShowStorageWarning;
            }
            else
            {
                Guide.BeginShowMessageBox
                (
                    "No Storage Selected",
                    "You have not selected a storage device. You may continue, " +
                    "however your, progress, stats and highscores will not be saved.\n\n" +
                    "Do you want to continue WITHOUT a storage device?",
                    new string[] { "Yes", "No" },
                    1,
                    MessageBoxIcon.Warning,
                    NoStorageResult,
                    player
                );
            }
        }

        private void ShowSignIn( PlayerIndex player )
        {
            if ( Guide.IsVisible )
            {
                _pendingMessage = ShowSignIn;
            }
            else
            {
                // Shows one sign-in pane, limited to online profiles.
                Guide.ShowSignIn( 1, true );
            }
        }

        private void ShowMarketPlaceTask( PlayerIndex player )
        {
            // Opens the marketplace after the purchase prompt, waiting through _pendingMessage if
            // the Guide is still visible.
            if ( Guide.IsVisible )
            {
                _pendingMessage = ShowMarketPlaceTask;
            }
            else
            {
                base.ShowMarketPlace( player );
            }
        }

        private void PurchaseGameResult( IAsyncResult result )
        {
            var playerIndex = (PlayerIndex)result.AsyncState;
            // Yes opens the marketplace through ShowMarketPlaceTask; No does nothing.
            switch ( Guide.EndShowMessageBox( result ) )
            {
                // Yes
                case 0:
                    ShowMarketPlaceTask( playerIndex );
                    break;
                // No
                case 1:
                    break;
            }
        }

        private void ShowTrialWarning( PlayerIndex player )
        {
            if ( Guide.IsVisible )
            {
                _pendingMessage = ShowTrialWarning;
            }
            else
            {
                try
                {
                    Guide.BeginShowMessageBox
                    (
                        "Full Mode Only",
                        "This feature is only availible in the full version of the game.\n\n" +
                        "Would you like to purchase the game now?",
                        new string[] { "Yes", "No" },
                        0,
                        MessageBoxIcon.Alert,
                        PurchaseGameResult,
                        player
                    );
                }
                catch
                {
                    // If opening the box throws, the warning is parked and tried again from
                    // Update.
                    _pendingMessage = ShowTrialWarning;
                }
            }
        }

        private void ShowLiveWarning( PlayerIndex player )
        {
            if ( Guide.IsVisible )
            {
                _pendingMessage = ShowLiveWarning;
            }
            else
            {
                try
                {
                    // The two choices are handled by GoldAccountChoice.
                    Guide.BeginShowMessageBox
                    (
                        "Xbox LIVE Gold Account Required",
                        "Avatar Paintball is primarily an online game. " +
                        "This requires an Xbox LIVE Gold Account. " +
                        "Without an Xbox LIVE Gold Account you will not be able to experience the online features.\n\n" +
                        "Would you like to sign in with an Xbox Live Gold Account Now?",
                        new string[] { "Log In Now", "Continue Without Online Features" },
                        0,
                        MessageBoxIcon.Alert,
                        GoldAccountChoice,
                        player
                    );
                }
                catch
                {
                    _pendingMessage = ShowLiveWarning;
                }
            }
        }

        private void SelectStorage( PlayerIndex player )
        {
            if ( Guide.IsVisible )
            {
                _pendingMessage = SelectStorage;
            }
            else
            {
                // The choice arrives in StorageSelected with the player passed as the async state.
                Guide.BeginShowStorageDeviceSelector
                (
                    player,
                    StorageSelected,
                     player
                );
            }
        }

        private bool StartPressed( PlayerIndex player )
        {
            // Points every screen at the controller that pressed Start. Returns true only once the
            // main menu is pushed; false means sign-in or storage selection is still pending, and
            // the storage callbacks call this again.
            this._startScreen.SelectedPlayer = player;
            this._joinScreen.SelectedPlayer = player;
            this._controlsScreen.SelectedPlayer = player;
            this._gameScreen.SelectedPlayer = player;
            this._mainMenu.SelectedPlayer = player;

            if ( SignedInGamer == null || SignedInGamer.IsGuest )
            {
                ShowSignIn( player );
                return false;
            }
            else
            {
                IsAvatarChecked = false;
                // A new entity for each start, so Draw's avatar check runs again.
                _player = new PlayerEntity( _avatarAnimations, player );

                // Storage is asked for before the menu appears, unless the player chose to go on
                // without it.
                if ( !NoStorage && _storageDevice == null )
                {
                    SelectStorage( player );
                    return false;
                }

                _menuGroup.PushScreen( _mainMenu );
                _player.Stats.GamerTag = SignedInGamer.Gamertag;
                // Runs after GamerTag is set; a successful load replaces the whole stats object.
                LoadPlayerData();
            }
            return true;
        }

        private void _startScreen_OnStartPressed( object sender, EventArgs e )
        {
            // Trial status is recorded at the moment Start is pressed.
            _startInTrial = Guide.IsTrialMode;
            StartPressed( this._startScreen.SelectedPlayer );
        }

        private void _gameScreen_ProcessingPlayerInput( object sender, DRANOVAN.XNA.Input.ControllerInputEventArgs e )
        {
            // In trial mode A, B or Y opens the marketplace for the controller that pressed it.
            if ( Guide.IsTrialMode )
            {
                var buttons = e.Controller.PressedButtons;
                if ( buttons.Y == ButtonState.Pressed ||
                     buttons.B == ButtonState.Pressed ||
                     buttons.A == ButtonState.Pressed )
                {
                    // Pass the player who sent to request here.
                    base.ShowMarketPlace( e.Controller.PlayerIndex );
                }
            }

            // Back saves and leaves the game, after UpdateScores runs with an empty list as in the
            // other leave paths; other input reaches the player only in PlayingState.
            if ( e.Controller.PressedButtons.Back == ButtonState.Pressed )
            {
                HighScores.UpdateScores(new List<PlayerStats>());
                SavePlayerData();
                EndCurrentGame();
            }
            else
            {
                if ( CurrentGameState is PlayingState )
                {
                    _player.ProcessInput( e.Controller, e.GameTime );
                }
            }
        }

        /// <summary>
        /// Leave this network session.
        /// </summary>
        public void EndCurrentGame()
        {
            // Clears every player's power-ups and all items, sets Idle, leaves, pops the game
            // group if it is on top, and only then forgets the player entities.
            foreach ( var pl in _netPlayers )
            {
                pl.Value.ClearPowerUps();
            }

            RemoveGameItems();

            CurrentNetworkState = NetworkConnectionState.Idle;

            base.LeaveGame();
            if ( ScreenManager.CurrentScreen == _gameGroup )
                ScreenManager.PopScreen();

            _netPlayers.Clear();
        }

        private void GenerateSpawnPoints()
        {
            // Draws random points from the environment and keeps only those at least 10 units from
            // every slot; a rejected candidate decrements x so the same slot is drawn again.
            // Unfilled slots still hold Vector3.Zero, so candidates within that distance of the
            // origin are rejected too, and the loop ends only once every slot is filled.
            for ( int x = 0; x < _spawnPoints.Length; ++x )
            {
                Vector3 test = _environment.GetRandomSpawnPoint( _rand );
                bool tooClose = false;
                for ( int y = 0; y < _spawnPoints.Length; ++y )
                {
                    if ( Vector3.DistanceSquared( test, _spawnPoints[y] ) < 100.0f )
                    {
                        tooClose = true;
                        break;
                    }
                }

                if ( tooClose )
                {
                    x--;
                }
                else
                {
                    _spawnPoints[x] = test;
                }
            }

            // Power-up points use the same scheme, lowered to height 0.25 and spaced 5 units
            // apart.
            for ( int x = 0; x < _powerUpSpawnPoints.Length; ++x )
            {
                Vector3 test = _environment.GetRandomSpawnPoint( _rand );
                test.Y = 0.25f;
                bool tooClose = false;
                for ( int y = 0; y < _powerUpSpawnPoints.Length; ++y )
                {
                    if ( Vector3.DistanceSquared( test, _powerUpSpawnPoints[y] ) < 25.0f )
                    {
                        tooClose = true;
                        break;
                    }
                }

                if ( tooClose )
                {
                    x--;
                }
                else
                {
                    _powerUpSpawnPoints[x] = test;
                }
            }
        }

        private void LoadPlayContent()
        {
            // The power-up and gun model lists are filled in a fixed order.
            _powerUpModels.Add( Content.Load<Model>( "PaintBallPowerUp" ) );
            _powerUpModels.Add( Content.Load<Model>( "SpeedPowerUp" ) );
            _powerUpModels.Add( Content.Load<Model>( "AccuracyPowerup" ) );
            _powerUpModels.Add( Content.Load<Model>( "TeleportPowerup" ) );
            _powerUpModels.Add( Content.Load<Model>( "ShieldPowerup" ) );
            _powerUpModels.Add( Content.Load<Model>( "StealthPowerup" ) );

            _gunModels.Add( Content.Load<Model>( "GunBasic" ) );
            _gunModels.Add( Content.Load<Model>( "Gun1" ) );
            _gunModels.Add( Content.Load<Model>( "Shotgun" ) );
            _gunModels.Add( Content.Load<Model>( "AutoGun" ) );

            // Must run after _environment exists, since spawn points are drawn from it;
            // LoadContent builds it before calling this method.
            GenerateSpawnPoints();

            _avatarAnimations = AvatarAnimationManager.Load( Content );

            _praxisModel = Content.Load<Model>( "Praxis" );
            _shieldBubbleModel = Content.Load<Model>( "SheildBubble" );
            _shadowModel = Content.Load<Model>( "Shadow" );
        }

        protected override void LoadContent()
        {
            // Loads sounds and starts the theme and ambience, builds the environment from the
            // town, transparency, collision and sky models, picks fonts, and creates the screens
            // and menu buttons before loading gameplay content.
            base.LoadContent();

            SoundManager.Instance.Load( "Sounds" );

            _musicCue = SoundManager.Instance.PlayInstance( "Theme" );
            _ambient = SoundManager.Instance.PlayInstance( "Birds" );

            var town = Content.Load<Model>( "TownDay" );
            var trans = Content.Load<Model>( "TownDayAlpha" );

            var col = Content.Load<Model>( "TownDayCol" );
            var sky = Content.Load<Model>( "SkyBox" );

            _environment = new Environment( sky, town, trans, col );
            
            var camPath = Content.Load<Model>( "CameraPath1" );

            _overheadCamera.LocalPosition = new Vector3( 20, 10, 20 );
            _overheadCamera.LookAtEntity = _environment;

            // Only a 1080-line back buffer gets the 1080 fonts; any other height uses the 720 set.
            if ( this.GraphicsDevice.PresentationParameters.BackBufferHeight == 1080 )
            {
                _UIFont = _gameFont = Content.Load<SpriteFont>( "Fonts\\1080\\MenuFont" );
                _consoleFont = Content.Load<SpriteFont>( "Fonts\\1080\\ConsoleFont" );
            }
            else
            {
                _UIFont = _gameFont = Content.Load<SpriteFont>( "Fonts\\720\\MenuFont" );
                _consoleFont = Content.Load<SpriteFont>( "Fonts\\720\\ConsoleFont" );
            }

            _joinScreen = new JoinScreen();
            _joinScreen.ProcessingPlayerInput += this._joinScreen_ProcessingPlayerInput;

            _menuGroup = new ScreenGroup( true, true );

            _upSellScreen = new UpSellScreen();
            _adScreen = new AdScreen();


            _menuBack = new MenuBackgroundScreen( town, trans, sky, camPath );

            _controlsScreen = new ControlsScreen( this );

            _startImage = Content.Load<Texture2D>( "StartScreen" );
            _menuLogo = Content.Load<Texture2D>( "MenuBack" );

            // Each button's ID is its MainMenuItems value, so selection does not depend on the
            // order buttons are added.
            var practiceItem = new ButtonControl( "Practice Mode", _gameFont );
            practiceItem.ID = ( int )MainMenuItems.PracticeOffline;
            practiceItem.Color = Color.White;
            practiceItem.SelectedColor = Color.Red;
            _mainMenu.Controls.Add( practiceItem );

            playOnlineControl = new ButtonControl( "Play Online", _gameFont );
            playOnlineControl.ID = ( int )MainMenuItems.PlayOnline;
            playOnlineControl.Color = Color.White;
            playOnlineControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add( playOnlineControl );


            var controlsControl = new ButtonControl( "Controls", _gameFont );
            controlsControl.ID = ( int )MainMenuItems.Controls;
            controlsControl.Color = Color.White;
            controlsControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add( controlsControl );

            // Kept in a field so _mainMenu_Updating can remove it once the game is owned.
            purchaseControl = new ButtonControl( "Purchase Now", _gameFont );
            purchaseControl.ID = ( int )MainMenuItems.Purchase;
            purchaseControl.Color = Color.White;
            purchaseControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add( purchaseControl );

            highSchoresControl = new ButtonControl( "Top Players", _gameFont );
            highSchoresControl.ID = ( int )MainMenuItems.Highscores;
            highSchoresControl.Color = Color.White;
            highSchoresControl.SelectedColor = Color.Red;
            _mainMenu.Controls.Add( highSchoresControl );

            _mainMenu.BackgroundColor = null;
            _mainMenu.BackgroundImage = _menuLogo;

            this.LoadPlayContent();

            _mainMenu.ClickSound = "MenuAccept";
            _mainMenu.SelectSound = "Click";
            _startScreen.ClickSound = "MenuAccept";
        }

        /// <summary>
        /// Set when an invite is accepted; JoinGame clears it, and _mainMenu_Updating acts on it if
        /// it is still set.
        /// </summary>
        private SignedInGamer inviteGamer = null;

        void NetworkSession_InviteAccepted( object sender, InviteAcceptedEventArgs e )
        {
            // An invite saves and ends any current game, rebuilds the start screens and runs the
            // start sequence for the invited gamer's controller; if that finishes at once the join
            // happens here, otherwise the main menu picks it up later.
            if ( InGame )
            {
                HighScores.UpdateScores( new List<PlayerStats>() );
                SavePlayerData();
                EndCurrentGame();
            }

            inviteGamer = e.Gamer;
            ScreenManager.Clear();
            SetupInitalScreens();

            if(  StartPressed( e.Gamer.PlayerIndex ))
            {
                if ( Guide.IsTrialMode )
                {
                    ShowTrialWarning( _startScreen.SelectedPlayer );
                }
                else if ( !this.SignedInGamer.Privileges.AllowOnlineSessions || this.SignedInGamer.IsGuest )
                {
                    ShowLiveWarning( _startScreen.SelectedPlayer );
                }
                else
                {
                    JoinGame( true, true );
                }
            }
        }

        public Vector3 GetRandomSpawnPoint()
        {
            // Uniform pick from the spawn table.
            return _spawnPoints[_rand.Next( _spawnPoints.Length )];
        }

        public Quaternion GetRandomRotation()
        {
            // A random turn about the vertical axis, from zero up to a full turn.
            return Quaternion.CreateFromAxisAngle( Vector3.Down, ( float )( Math.PI * 2 * _rand.NextDouble() ) );
        }

        public void TeleportToRandomSpawn( PlayerEntity player, bool playLeaveEffect, bool stayinplace )
        {
            // The move is sent as a message rather than applied directly; the TeleportMessage
            // branch of OnMessage applies it even when the sender is local. With stayinplace the
            // current position and rotation are sent, as StartRound does.
            if ( stayinplace )
            {
                TeleportMessage.Send( ( LocalNetworkGamer )player.Gamer, player.LocalPosition, player.LocalRotation, playLeaveEffect );
            }
            else
            {
                TeleportMessage.Send( ( LocalNetworkGamer )player.Gamer, GetRandomSpawnPoint(), GetRandomRotation(), playLeaveEffect );
            }
        }

        protected override void Initialize()
        {
            // The sprite batch is made before base.Initialize, which in XNA calls LoadContent.
            _spriteBatch = new SpriteBatch( GraphicsDevice );
            base.Initialize();
        }

        private void SetupInitalScreens()
        {
            // The menu background goes under the menu group, and the start screen ends on top
            // inside the group, above the up-sell and ad screens.
            ScreenManager.Clear();

            ScreenManager.PushScreen( _menuBack );
            ScreenManager.PushScreen( _menuGroup );
            _menuGroup.PushScreen( _adScreen );
            _menuGroup.PushScreen( _upSellScreen );
            _menuGroup.PushScreen( _startScreen );
        }

        protected override void OnFirstFrame()
        {
            SetupInitalScreens();

            // The invite handler is attached once, on the first frame.
            NetworkSession.InviteAccepted += this.NetworkSession_InviteAccepted; 

            base.OnFirstFrame();
        }

        private void SendDelayedAvatarDescription()
        {
            // Staggers the send by the local gamer's place in the session: 0.1 s plus 0.5 s per
            // index, so index 0 sends after 0.1 s and index 3 after 1.6 s. A countdown already
            // running is left alone.
            if ( _sendAvatarDescTimer <= TimeSpan.Zero )
            {
                var index = GetGamerNetworkIndex();
                _sendAvatarDescTimer = TimeSpan.FromSeconds( 0.1 + 0.5 * index );
            }
        }

        private void SendDelayedHighScores()
        {
            if ( _sendHighScoresDescTimer <= TimeSpan.Zero )
            {
                var index = GetGamerNetworkIndex();
                _sendHighScoresDescTimer = TimeSpan.FromSeconds( 0.1 + 0.5 * index );
            }
        }

        private void SendAvatarDescription()
        {
            // Sends from the first local gamer.
            if ( IsAvatarVisible )
            {
                Net.AvatarDescriptionMessage.Send( CurrentNetworkSession.LocalGamers[0] );
            }
        }

        public void SendGunState()
        {
            GunChangeMessage.Send( CurrentNetworkSession.LocalGamers[0], this._player.Gun.GunType );
        }

        public void SendGameState()
        {
            GameStateMessage.Send( CurrentNetworkSession.LocalGamers[0], this );
        }

        private void SendScore()
        {
            ScoreMessage.Send( CurrentNetworkSession.LocalGamers[0], _player );
        }

        private void SendHighScores()
        {
            HighScoreMessage.Send( CurrentNetworkSession.LocalGamers[0], HighScores );
        }

        protected override void OnGamerJoined( NetworkGamer gamer )
        {
            // Registers the newcomer; null means a local gamer other than the selected player,
            // which is ignored.
            PlayerEntity pl = AddNetworkGamer( gamer );
            if ( pl == null )
            {
                // Replicated login?
                return;
            }

            GameConsole.WriteLine( gamer.Gamertag + " Has Joined" );

            // When someone remote joins, this machine sends its avatar after a delay, and its gun,
            // score and high scores at once.
            if ( !gamer.IsLocal )
            {
                SendDelayedAvatarDescription();
                SendGunState();
                SendScore();
                SendHighScores();
            }

            // The host also sends the game state and every current item.
            if ( CurrentNetworkSession.LocalGamers[0].IsHost )
            {
                SendGameState();

                foreach ( var item in _environment._gameItems )
                {
                    ItemCreatedMessage.Send( ( LocalNetworkGamer )_player.Gamer, item.Value );
                }
            }

            // During play the entity is put into the scene right away; otherwise StartRound adds
            // it.
            if ( CurrentGameState is PlayingState )
            {
                if ( pl.Parent != null )
                {
                    pl.RemoveFromParent();
                }

                _gameScreen.Scene.Children.Add( pl );
            }

            // A host that is no longer alone removes the dummies.
            if ( CurrentNetworkSession.IsHost && CurrentNetworkSession.AllGamers.Count > 1 )
            {
                this.KillDummies();
            }
        }

        public void KillDummies()
        {
            // Sends a not-consumed ItemConsumedMessage for each dummy; removal happens when those
            // messages arrive, and with more than one gamer OnMessage does not replace them.
            foreach ( var item in _environment._gameItems )
            {
                var dummy = item.Value as DummyAvatar;
                if ( dummy != null )
                {
                    ItemConsumedMessage.Send( ( LocalNetworkGamer )_player.Gamer, item.Value, false );
                }
            }
        }

        public void SpawnDummies()
        {
            var netGamer = ( LocalNetworkGamer )Instance._player.Gamer;

            // Practice, trial, a missing network gamer or no online play only announce targets;
            // otherwise the message tells the player others may join. Either way TotalDummies
            // dummies are created.
            if ( this.PracticeMode ||
                Guide.IsTrialMode || netGamer == null ||
                !netGamer.SignedInGamer.Privileges.AllowOnlineSessions || SignedInGamer.IsGuest )
            {
                this._gameUI.ShowScreenMessage2( "Shoot the Targets" );
            }
            else
            {
                this._gameUI.ShowScreenMessage( "Waiting for Players" );
                this._gameUI.ShowScreenMessage2( "Shoot Targets for extra points" );
            }

            for ( int x = 0; x < TotalDummies; x++ )
            {
                CreateDummy();
            }
        }

        public override void OnSessionEnded( NetworkSessionEndReason reason )
        {
            // Every end reason is handled the same way: scores are saved and the game is left
            // before the base handler runs.
            switch ( reason )
            {
                case NetworkSessionEndReason.ClientSignedOut:
                    break;
                case NetworkSessionEndReason.HostEndedSession:
                    break;
                case NetworkSessionEndReason.Disconnected:
                    break;
                case NetworkSessionEndReason.RemovedByHost:
                    break;
            }

            HighScores.UpdateScores( new List<PlayerStats>() );
            SavePlayerData();

            EndCurrentGame();

            base.OnSessionEnded( reason );
        }

        protected override void OnGamerLeft( NetworkGamer gamer )
        {
            // A null gamer is skipped, but the alone check still runs.
            if(  gamer != null )
            {
                GameConsole.WriteLine( gamer.Gamertag + " Has Left" );
                RemoveNetworkGamer( gamer );
            }

            // When only the local gamer remains, dummies are spawned.
            if ( this.CurrentNetworkSession.AllGamers.Count == 1 )
            {
                this.SpawnDummies();
            }
        }

        void RemoveNetworkGamer( NetworkGamer gamer )
        {
            PlayerEntity pl;
            // Removes the entity from both the scene and the map.
            if ( _netPlayers.TryGetValue( gamer, out pl ) )
            {
                _gameScreen.Scene.Children.Remove( pl );
                _netPlayers.Remove( gamer );
            }
        }

        int GetPlayerIndex( NetworkGamer gamer )
        {
            return CurrentNetworkSession.AllGamers.IndexOf( gamer );
        }

        PlayerEntity AddNetworkGamer( NetworkGamer gamer )
        {
            PlayerEntity pl = null;
            // The color is chosen before the gamer is stored, so colors already held by others are
            // skipped.
            var pc = GetPaintColor();

            // A local gamer reuses _player, and any local gamer signed in as someone else returns
            // null; a remote gamer gets a new entity.
            if ( gamer.IsLocal )
            {
                var local = ( LocalNetworkGamer )gamer;
                if ( local.SignedInGamer != _player.SignedInGamer )
                {
                    return null;
                }

                pl = _player;
            }
            else
            {
                pl = new PlayerEntity( _avatarAnimations );
            }

            pl.Connect( gamer, pc );
            // Remote entities are parked far off at (1000, 1000, 1000) until a teleport message
            // places them; the local player spawns at a random point.
            if ( _player != pl )
            {
                pl.LocalPosition = new Vector3( 1000, 1000, 1000 );
            }
            else
            {
                pl.LocalPosition = GetRandomSpawnPoint();
                pl.LocalRotation = GetRandomRotation();
            }
            _netPlayers[gamer] = pl;

            // The entity is detached from any parent, and callers add it to the scene.
            if ( pl.Parent != null )
            {
                pl.RemoveFromParent();
            }

            return pl;
        }

        PlayerEntity GetPlayerFromID( byte id )
        {
            // Looks up by network id; null when either the gamer or its entity is unknown.
            var gamer = CurrentNetworkSession.FindGamerById( id );
            if ( gamer != null )
            {
                PlayerEntity val;
                if ( _netPlayers.TryGetValue( gamer, out val ) )
                {
                    return val;
                }
            }

            return null;
        }

        /// <summary>
        /// Get a color for a new player. Try not to use the same color twice.
        /// </summary>
        /// <returns></returns>
        private Color GetPaintColor()
        {
            // Example: with players using Lime and Yellow, Magenta comes back. White, which is
            // also in the list, is the result once every color is in use.
            for ( int x = 0; x < _paintColors.Length; x++ )
            {
                if (! IsColorTaken( this._paintColors[x] ) )
                {
                    return _paintColors[x];
                }
            }

            // All colors taken.
            return Color.White;
        }

        private bool IsColorTaken( Color color )
        {
            // Linear scan over the current players.
            foreach ( var pl in _netPlayers )
            {
                if ( pl.Value.PaintColor == color )
                {
                    return true;
                }
            }

            return false;
        }

        private void CreateDummy()
        {
            // Starts at a random power-up point and walks forward, wrapping at the end, until a
            // point lies at least 5 units (squared distance 25) from every item. If the walk
            // returns to its start, the start point is used anyway. Example: starting at 199 when
            // 199 is taken, it tries 0, then 1, and so on.
            var dummy = DummyAvatar.Create( _rand );
            bool isTooNear = false;

            int firstIndex;
            int powerIndex = _rand.Next( _powerUpSpawnPoints.Length );
            firstIndex = powerIndex;

            var position = Vector3.Zero;
            do
            {
                isTooNear = false;
                position = _powerUpSpawnPoints[powerIndex];

                foreach ( var item in _environment._gameItems )
                {
                    var pos = item.Value.LocalPosition;
                    if ( Vector3.DistanceSquared( pos, position ) < 25.0f )
                    {
                        isTooNear = true;
                        break;
                    }
                }

                if ( isTooNear )
                {
                    powerIndex = ( powerIndex + 1 ) % _powerUpSpawnPoints.Length;
                    if ( firstIndex == powerIndex )
                    {
                        position = _powerUpSpawnPoints[powerIndex];
                        break;
                    }
                }
            }
            while ( isTooNear );

            dummy.LocalPosition = position;
            // Added locally before the message goes out, so when this machine receives its own
            // ItemCreatedMessage the duplicate ID is skipped.
            _environment._gameItems[dummy.ID] = dummy;
            _gameScreen.Scene.Children.Add( dummy );
            ItemCreatedMessage.Send( ( LocalNetworkGamer )_player.Gamer, dummy );
        }

        private void CreatePowerUp()
        {
            // Same placement walk as CreateDummy, applied to a random power-up.
            var pw = Powerup.CreateRandom( _rand );
            bool isTooNear = false;

            int firstIndex;
            int powerIndex = _rand.Next( _powerUpSpawnPoints.Length );
            firstIndex = powerIndex;

            var position = Vector3.Zero;
            do
            {
                isTooNear = false;
                position = _powerUpSpawnPoints[powerIndex];

                foreach ( var item in _environment._gameItems )
                {
                    var pos = item.Value.LocalPosition;
                    if ( Vector3.DistanceSquared( pos, position ) < 25.0f )
                    {
                        isTooNear = true;
                        break;
                    }
                }

                if ( isTooNear )
                {
                    powerIndex = ( powerIndex + 1 ) % _powerUpSpawnPoints.Length;
                    if ( firstIndex == powerIndex )
                    {
                        position = _powerUpSpawnPoints[powerIndex];
                        break;
                    }
                }
            }
            while ( isTooNear );

            pw.LocalPosition = position;
            _environment._gameItems[pw.ID] = pw;
            _gameScreen.Scene.Children.Add( pw );
            ItemCreatedMessage.Send( ( LocalNetworkGamer )_player.Gamer, pw );
        }

        protected override void OnMessage( Net.Message message )
        {
            PlayerEntity player = null;

            // Messages from senders without an entity are dropped; each branch below then handles
            // one message type.
            if ( !this._netPlayers.TryGetValue( message.Sender, out player ) )
            {
                // A unknown gamer may of just joined, or someone who failed to leave... who knows.
                // Just ignore these messages.
                return;
            }

            if ( message as PlayAnimationMessage != null )
            {
                // Animations of the local player are not taken from the network.
                if ( player.IsLocal )
                {
                    // We do move locally.
                    return;
                }


                // A request is dropped while a TeleportAction is queued, so it cannot reset the
                // queued actions away.
                foreach ( var act in player.ActionQueue )
                {
                    // We don't want to overrun a teleport action
                    if ( act is TeleportAction )
                    {
                        return;
                    }
                }

                var msg = (PlayAnimationMessage)message;

                player.AnimationSpeed = 1.0f;
                player.LocalVelocity = Vector3.Zero;
                player.ResetActions();
                player.ActionQueue.Enqueue(new PlayAnimationAction(msg.AnimID, true, true));
            }
            else if ( message as GunChangeMessage != null )
            {
                var gun = ( GunChangeMessage )message;
                // The gun type is also recorded as the last gun, which is saved with the stats.
                player.Gun.SetupGun( gun.GunType );
                player.Stats.LastGun = gun.GunType;
            }
            else if ( message as HighScoreMessage != null )
            {
                if( player == _player )
                {
                    // Don't need to take messages from own player.
                    return;
                }

                var hsmsg = ( HighScoreMessage )message;
                HighScores.UpdateScores( hsmsg.HighScores.Scores );
            }
            else if ( message as ItemConsumedMessage != null )
            {
                var msg = ( ItemConsumedMessage )message;
                GameItemEntity item = null;
                // Consumed credits the sender; not consumed removes the item without a consumer,
                // as KillDummies sends. The host then replaces power-ups, and dummies only while
                // alone.
                if ( msg.Consumed )
                {
                    item = _environment.ConsumeItem( msg.ItemID, player );
                }
                else
                {

                    item = _environment.ConsumeItem( msg.ItemID, null );
                }

                if ( _player.Gamer.IsHost )
                {
                    if ( item is Powerup )
                    {
                        CreatePowerUp();
                    }

                    if ( item is DummyAvatar && this.CurrentNetworkSession.AllGamers.Count == 1 )
                    {
                        CreateDummy();
                    }
                }
            }
            else if ( message as ItemCreatedMessage != null )
            {
                var msg = ( ItemCreatedMessage )message;
                var item = msg.CreateItem();
                // Items already known by ID are skipped, including those the host added before
                // announcing them.
                if ( _environment._gameItems.ContainsKey( item.ID ) )
                {
                    return;
                }
                _environment._gameItems[item.ID] = item;
                _gameScreen.Scene.Children.Add( item );
            }
            else if ( message as ScoreMessage != null )
            {
                var score = ( ScoreMessage )message;
                // The local player's own score is not overwritten from the network.
                if (  player == this._player  )
                {
                    return;
                }

                score.ApplyScore( player );
            }
            else if ( message as GameStateMessage != null )
            {
                var msg = ( GameStateMessage )message;

                // Only non-host machines apply game state, and only once the local entity has a
                // gamer.
                if ( _player.Gamer == null || _player.Gamer.IsHost )
                {
                    return;
                }

                msg.ApplyStateChanges( this );
            }
            else if ( message as ShootMessage != null )
            {
                var msg = ( ShootMessage )message;
                // Shots are replayed from the seed and shot count the message carries.
                player.Gun.ProcessShootMessage( msg.Seed, msg.Shots );
            }
            else if ( message as TeleportMessage != null )
            {
                var msg = ( TeleportMessage )message;
                // Applied for every sender, but only remote players are made active by it.
                msg.Apply( player );

                if ( message.Sender.IsLocal )
                {
                    return;
                }

                player.IsActive = true;
            }
            else if ( message as PlayerUpdateMessage != null )
            {
                if ( message.Sender.IsLocal )
                {
                    return;
                }

                var msg = ( PlayerUpdateMessage )message;
                msg.Apply( player );
            }
            else if ( message as PlayerHitMessage != null )
            {
                var msg = ( PlayerHitMessage )message;
                // Hits naming an unknown gamer are ignored. The target loses its power-ups and the
                // game mode scores the hit for the sender.
                var target = GetPlayerFromID( msg.HitGamerID );

                if ( target == null )
                {
                    return;
                }

                var winner = player;

                target.ClearPowerUps();
                _gameMode.ScoreHit( winner, target );


                if ( target != null )
                {
                    var hadPoint = target.IsActive;
                    target.IsActive = false;

                    // If the local player was active when hit, it plays a random defeat animation
                    // with a TeleportAction queued after it.
                    if ( target == _player && hadPoint )
                    {
                        // Teleport the player off the field...
                        AnimationID defeatAnimation = AnimationID.Defeat6;

                        switch ( Instance._rand.Next( 4 ) )
                        {
                            case 0:
                                defeatAnimation = AnimationID.Defeat1; break;
                            case 1:
                                defeatAnimation = AnimationID.Defeat2;
                                break;
                            case 2:
                                defeatAnimation = AnimationID.Defeat5;
                                break;
                            case 3:
                                defeatAnimation = AnimationID.Defeat6; break;
                        }

                        _player.AnimationSpeed = 1.0f;
                        _player.LocalVelocity = Vector3.Zero;
                        _player.CurrentAnimations.Clear();
                        _player.ResetActions();
                        _player.ActionQueue.Enqueue(new PlayAnimationAction(defeatAnimation, true, true));
                        _player.ActionQueue.Enqueue(new DRANOVAN.XNA.Games.AvatarPaintBall.Actions.TeleportAction());
                    }
                }
            }
            else if ( message as Net.AvatarDescriptionMessage != null && !message.Sender.IsLocal )
            {
                // Only remote avatar descriptions are applied.
                var msg = ( DRANOVAN.XNA.Net.AvatarDescriptionMessage )message;
                player.SetDescription( msg.AvatarDescriptionData );
            }
        }

        private int GetGamerNetworkIndex()
        {
            // Position of the first local gamer in AllGamers, or 0 when there is none.
            var session = this.CurrentNetworkSession;
            for ( int x = 0; x < session.AllGamers.Count; x++ )
            {
                if ( session.AllGamers[x].IsLocal )
                {
                    return x;
                }
            }

            return 0;
        }

        /// <summary>
        /// Runs from 0 up to the gamer count and back to 0, so each gamer's index comes up once per
        /// cycle.
        /// </summary>
        private int _currentFrameNumber = 0;

        protected override void SendNetworkUpdates( NetworkSession session )
        {
            // Sends the player update only on frames where the counter equals the local gamer's
            // index. Example: with three gamers and the local one at index 1, the counter runs 1,
            // 2, 3, 0, 1, …, so an update goes out every fourth frame.
            this._currentFrameNumber++;
            if ( this._currentFrameNumber > session.AllGamers.Count )
            {
                this._currentFrameNumber = 0;
            }

            for ( int x = 0; x < session.AllGamers.Count; ++x )
            {
                if ( session.AllGamers[x].IsLocal && x != this._currentFrameNumber )
                {
                    return;
                }
            }

            // Nothing is sent while the player is inactive.
            if ( _player != null && session.LocalGamers.Count > 0 && this._player.IsActive )
            {
                PlayerUpdateMessage.Send( session.LocalGamers[0], _player, InputManager.Controllers[(int)_gameScreen.SelectedPlayer] );
            }
        }

        /// <summary>
        /// Set when the player agrees to go on without a device; cleared with the device when the
        /// main menu deactivates.
        /// </summary>
        public bool NoStorage = false;

        public StorageDevice _storageDevice;

        public SignedInGamer SignedInGamer
        {
            // The signed-in gamer on the selected controller, or null when none is signed in
            // there.
            get
            { return Gamer.SignedInGamers[_startScreen.SelectedPlayer]; }
        }

        /// <summary>
        /// Runs on a pool thread and locks the device so it does not overlap LoadPlayerData, which
        /// locks the same object. Writes the header (ident, version, length) and then the encrypted
        /// bytes; errors are swallowed, so a failed save is silent.
        /// </summary>
        void SaveThread( StorageDevice device, byte[] data )
        {
            try
            {
                lock ( device )
                {
                    using ( var cont = device.OpenContainer( "AvatarPaintBall" ) )
                    {
                        var file = Path.Combine( cont.Path, "savegame.sav" );
                        using ( var fileStream = File.Open( file, FileMode.OpenOrCreate ) )
                        {
                            var binStream = new BinaryWriter( fileStream );
                            binStream.Write( FileIdent );
                            binStream.Write( FileVersion );
                            binStream.Write( data.Length );
                            binStream.Write( data );
                            binStream.Flush();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        public void SavePlayerData()
        {
            try
            {
                // Saves only for signed-in non-guests with online privileges and a connected
                // device.
                if ( !NoStorage &&
                    SignedInGamer != null && !SignedInGamer.IsGuest &&
                    SignedInGamer.Privileges.AllowOnlineSessions &&
                    _storageDevice != null && _storageDevice.IsConnected )
                {
                    // 8126 is only the starting capacity; the stream grows as needed. Stats are
                    // written before high scores, the order LoadPlayerData reads them.
                    var stats = new MemoryStream( 8126 );
                    var bin = new BinaryWriter( stats );
                    _player.Stats.Save( bin );
                    this.HighScores.Save( bin );
                    bin.Flush();

                    var buffer = stats.ToArray();
                    // Encrypted with RBlock.KeyData, and nothing is written if the device lacks
                    // space for the result.
                    buffer = SecurityTools.EncryptData( RBlock.KeyData, buffer );

                    if ( _storageDevice.FreeSpace < buffer.Length )
                    {
                        return;
                    }

                    // The device is dropped when the main menu closes, perhaps before the save runs.
                    var device = _storageDevice;
                    System.Threading.ThreadPool.QueueUserWorkItem( state => SaveThread( device, buffer ) );
                }
            }
            catch
            {
            }
        }

        public void LoadPlayerData()
        {
            // Reads stats and high scores back in the order SavePlayerData writes them. Any
            // failure, such as a missing file, wrong ident or version, or a read or decrypt error,
            // leaves the current stats and high scores in place.
            bool needsRefund = false;
            try
            {
                if ( !NoStorage && _storageDevice != null && _storageDevice.IsConnected )
                {
                    byte[] buffer = null;

                    lock ( this._storageDevice )
                    {
                        using ( var cont = _storageDevice.OpenContainer( "AvatarPaintBall" ) )
                        {
                            // Delete the old save file.
                            try
                            {
                                // An older save file is always deleted. If its creation time falls
                                // in one fixed window and the current time in another, needsRefund
                                // is set, which unlocks everything and saves at the end.
                                var playerFile = Path.Combine( cont.Path, "player.sav" );
                                if ( File.Exists( playerFile ) )
                                {
                                    var createTime = File.GetCreationTime( playerFile );

                                    var needsRefundDate = new DateTime( 2010, 6, 1 );
                                    var refundEndDate = new DateTime( 2010, 7, 28 );
                                    if ( createTime > needsRefundDate && createTime < refundEndDate )
                                    {
                                        var refundStart = new DateTime( 2010, 7, 1 );
                                        var refundEnd = new DateTime( 2010, 8, TotalDummies );
                                        var nowTime = DateTime.Now;

                                        if ( nowTime > refundStart && nowTime < refundEnd )
                                        {
                                            needsRefund = true;
                                        }
                                    }

                                    File.Delete( playerFile );
                                }
                            }
                            catch
                            {
                                // Whatever. Ah' don't care no moe.
                            }

                            var file = Path.Combine( cont.Path, "savegame.sav" );
                            using ( var fileStream = File.Open( file, FileMode.Open, FileAccess.Read, FileShare.Read ) )
                            {
                                var binStream = new BinaryReader( fileStream );
                                var ident = binStream.ReadInt32();
                                if ( ident != FileIdent )
                                {
                                    throw new ApplicationException();
                                }

                                // Version
                                var version = binStream.ReadInt32();
                                if ( version != FileVersion )
                                {
                                    throw new ApplicationException();
                                }

                                // Only dataLength bytes are read after the header, so anything
                                // past them in the file is ignored.
                                var dataLength = binStream.ReadInt32();
                                buffer = binStream.ReadBytes( dataLength );
                                buffer = SecurityTools.DecryptData( RBlock.KeyData, buffer );
                            }
                        }
                    }

                    var stats = new MemoryStream( buffer );
                    var bin = new BinaryReader( stats );
                    var playerStats = new PlayerStats();
                    playerStats.Load( bin );
                    // The gun is set from the loaded stats before high scores are read; stats and
                    // high scores replace the current ones only after both have loaded.
                    _player.Gun.SetupGun( playerStats.LastGun );

                    var highScores = new HighScoreManager();
                    highScores.Load( bin );
                    this.HighScores = highScores;
                    _player.Stats = playerStats;
                }
            }
            catch
            {
                // Who cares. Just use defaults.
            }

            // An empty table gets the player's own stats as its first entry.
            if ( this.HighScores.Scores.Count == 0 )
            {
                AvatarPaintballGame.Instance.HighScores.Scores.Add( AvatarPaintballGame.Instance._player.Stats );
            }

            if ( needsRefund )
            {
                _player.Stats.UnlockAll = true;
                SavePlayerData();
            }
        }

    }
}
