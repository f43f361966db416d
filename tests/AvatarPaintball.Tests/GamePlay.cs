using System;
using System.IO;
using System.Threading;
using DRANOVAN.XNA.Avatars;
using DRANOVAN.XNA.Games.AvatarPaintBall;
using DRANOVAN.XNA.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

// The games under test share statics (AvatarPaintballGame.Instance, Console): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarPaintball.Tests
{
    /// <summary>
    /// Runs the real game as Program.Main does, with a pad script on standard input and its storage
    /// in a temporary folder, and keeps what it printed.
    /// </summary>
    internal sealed class GamePlay : IDisposable
    {
        /// <summary>Start (sign in), Start (storage selector), A (hard drive): the main menu.</summary>
        public const string ToMainMenu = "wait 5\nStart\nwait 5\nStart\nwait 5\nA\nwait 10\n";

        /// <summary>From the main menu, Practice Mode up to the first frames of the round.</summary>
        public const string ToPracticeRound = ToMainMenu + "A\nwait 1220\n";

        /// <summary>
        /// A fresh folder per GamePlay, so a save from one test is never loaded by another.
        /// </summary>
        public readonly string StorageFolder = Path.Combine(Path.GetTempPath(), "avatarpaintball-" + Guid.NewGuid().ToString("N"));
        public AvatarPaintballGame Game;
        public string Output;

        public GamePlay()
        {
            // The game's storage goes under this folder, hence the XnaStorage path in SaveFile.
            // This variable is process-wide, which is another reason tests run one at a time.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", StorageFolder);
        }

        public string SaveFile
        {
            get { return Path.Combine(StorageFolder, "XnaStorage", "AvatarPaintBall", "savegame.sav"); }
        }

        public AvatarPaintballGame Run(string script, Action<AvatarPaintballGame> beforeRun = null)
        {
            // Called on every Run, because Run may be called more than once on the same GamePlay.
            CommonAssembly.Initalize();
            AvatarsAssembly.Initalize();

            // The game before is disposed before a new one is made, since both would share
            // AvatarPaintballGame.Instance.
            if (Game != null)
            {
                Game.Dispose();
            }
            Game = new AvatarPaintballGame();
            if (beforeRun != null)
            {
                beforeRun(Game);
            }
            Output = RunScript(Game, script);
            return Game;
        }

        /// <summary>Runs a game with the pad script on standard input; returns what it printed.</summary>
        public static string RunScript(Microsoft.Xna.Framework.Game game, string script)
        {
            // The console streams are saved so the finally block can put them back even when the
            // game throws. Otherwise later tests would read and print through a dead script.
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetIn(new StringReader(script));
            Console.SetOut(printed);
            try
            {
                game.Run();
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return printed.ToString();
        }

        /// <summary>Runs the action once, on the given frame of the round (counted from its start).</summary>
        public static void OnRoundFrame(AvatarPaintballGame game, int frame, Action action)
        {
            // Each call has its own counter, and only frames in PlayingState count. The counter is
            // never reset, so the action runs in the first round only and never in a later one.
            int playing = 0;
            game._gameScreen.Updating += (sender, e) =>
            {
                if (game.CurrentGameState is PlayingState && ++playing == frame)
                {
                    action();
                }
            };
        }

        /// <summary>Stands the player in the open at the origin facing -Z; returns the spot on the ground that lies the
        /// distance in front of the gun's muzzle.</summary>
        public static Vector3 AimFromOrigin(AvatarPaintballGame game, float distance)
        {
            PlayerEntity player = game._player;
            player.LocalPosition = new Vector3(0, DRANOVAN.XNA.Games.AvatarPaintBall.Environment.GroundLevel, 0);
            player.LocalRotation = Quaternion.Identity;
            Vector3 tip = game._gunModels[(int)player.Gun.GunType].Bones["BarrelTip"].Transform.Translation;
            // The barrel tip bone plus the bullet offset, taken into world space, is where a shot
            // leaves the gun.
            Vector3 muzzle = Vector3.Transform(tip + Gun.BulletSaftyOffset, player.Gun.LocalToWorld);
            return new Vector3(muzzle.X, 0, muzzle.Z - distance);
        }

        /// <summary>The game saves on a worker thread; waits for the file.</summary>
        public byte[] WaitForSaveFile()
        {
            // Up to 100 polls of 50 ms each, about 5 s, for the file to appear. The extra 100 ms
            // after that lets the write finish. ReadAllBytes throws if the file never came.
            for (int i = 0; i < 100 && !File.Exists(SaveFile); i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(100);
            return File.ReadAllBytes(SaveFile);
        }

        public void Dispose()
        {
            if (Game != null)
            {
                Game.Dispose();
            }
            // A save may still be writing on its worker thread.
            for (int attempt = 1; Directory.Exists(StorageFolder); attempt++)
            {
                // Up to 20 attempts, 50 ms apart. On the 20th attempt the filter is false, so the
                // IOException is thrown.
                try
                {
                    Directory.Delete(StorageFolder, true);
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }
    }
}
