// Stand-in for the XNA Framework 3.1 audio (XACT, Windows / Xbox 360 only), written for this project from its
// callers. It is silent and reads no files: every cue name plays, and a cue is playing from Play until Stop.

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        Immediate = 1,
    }

    public class AudioEngine
    {
        public AudioEngine(string settingsFile)
        {
        }

        public void Update()
        {
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        public Cue GetCue(string name)
        {
            return new Cue();
        }
    }

    public sealed class Cue
    {
        internal Cue()
        {
        }

        public bool IsPlaying { get; private set; }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop(AudioStopOptions options)
        {
            IsPlaying = false;
        }

        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
        }
    }

    public class AudioEmitter
    {
        public Vector3 Position { get; set; }

        public Vector3 Forward { get; set; }

        public Vector3 Up { get; set; }

        public Vector3 Velocity { get; set; }
    }

    public class AudioListener
    {
        public Vector3 Position { get; set; }

        public Vector3 Forward { get; set; }

        public Vector3 Up { get; set; }

        public Vector3 Velocity { get; set; }
    }
}
