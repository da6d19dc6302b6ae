// Stand-in for the XNA Framework 3.1 XACT audio device: the engine and banks open their files, the
// sound bank knows the cue names its file lists (one a line), and a cue keeps its play state.
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Xna.Framework.Audio
{
    internal static class AudioFile
    {
        internal static string[] Read(string path)
        {
            return File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, path.Replace('\\', '/')));
        }
    }

    public class AudioEngine
    {
        public AudioEngine(string settingsFile) { AudioFile.Read(settingsFile); }

        public void Update() { }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { AudioFile.Read(nonStreamingWaveBankFilename); }
    }

    public class SoundBank
    {
        private string[] cueNames;

        public SoundBank(AudioEngine audioEngine, string filename)
        {
            cueNames = AudioFile.Read(filename).Where(line => line.Length > 0).ToArray();
        }

        public Cue GetCue(string name)
        {
            if (!cueNames.Contains(name)) throw new ArgumentException("The cue " + name + " is not in the sound bank.");
            return new Cue(name);
        }
    }

    public class Cue
    {
        internal Cue(string name) { Name = name; }

        public string Name { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }

        public void Play() { IsPlaying = true; IsPaused = false; }

        public void Pause()
        {
            if (IsPlaying) { IsPlaying = false; IsPaused = true; }
        }

        public void Resume()
        {
            if (IsPaused) { IsPlaying = true; IsPaused = false; }
        }
    }
}
