/*
 * Single shared player for one XACT project; its engine, wave bank and sound bank are read from
 * the Content folder. Load must run before any PlayInstance call, because the sound bank is null
 * until then. Update pumps the engine and does nothing before Load.
 */
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace DRANOVAN.XNA.Audio
{
    /// <summary>
    /// Plays the cues of an XACT project.
    /// </summary>
    public class SoundManager
    {
        #region Fields

        /// <summary>
        /// Created on first use of the class; the private constructor leaves every field null until
        /// Load.
        /// </summary>
        private static readonly SoundManager _instance = new SoundManager();

        private AudioEngine _engine;
        private WaveBank _waveBank;
        private SoundBank _soundBank;

        #endregion

        #region Constructor

        private SoundManager()
        {
        }

        #endregion

        #region Properties

        public static SoundManager Instance
        {
            get { return _instance; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the XACT project: its settings file name.xgs, the wave bank and the sound bank.
        /// </summary>
        public void Load(string name)
        {
            // The engine is made first because both banks take it. Only the settings file name
            // varies, and the banks come from fixed names, so a second Load opens the same banks
            // again.
            _engine = new AudioEngine(Path.Combine("Content", name + ".xgs"));
            _waveBank = new WaveBank(_engine, Path.Combine("Content", "Wave Bank.xwb"));
            _soundBank = new SoundBank(_engine, Path.Combine("Content", "Sound Bank.xsb"));
        }

        /// <summary>
        /// Each call takes a new cue from the sound bank and starts it; the caller keeps the cue to
        /// stop or query it.
        /// </summary>
        public Cue PlayInstance(string cueName)
        {
            Cue cue = _soundBank.GetCue(cueName);
            cue.Play();
            return cue;
        }

        public Cue PlayInstance(string cueName, AudioListener listener, AudioEmitter emitter)
        {
            Cue cue = _soundBank.GetCue(cueName);
            // 3D settings are applied before Play, so the cue starts at its position.
            cue.Apply3D(listener, emitter);
            cue.Play();
            return cue;
        }

        /// <summary>
        /// Internal, so it is driven from within this library.
        /// </summary>
        internal void Update()
        {
            if (_engine != null)
            {
                _engine.Update();
            }
        }

        #endregion
    }
}
