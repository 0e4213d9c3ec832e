using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace GARRINIX.Multispaceinvaders.Audio
{
    /// <summary>
    /// Contains all audio engine functions
    /// </summary>
    public class SoundWrapper
    {
        /// <summary>XACT audio engine</summary>
        private AudioEngine engine;
        /// <summary>Sound effects grouped by category</summary>
        private WaveBank waveBank;
        /// <summary>Type of bank</summary>
        private SoundBank soundBank;
        /// <summary>Background music</summary>
        private Cue backgroundMusic;
        /// <summary>Volume of sound effects</summary>
        private int soundVolume;
        /// <summary>Volume of music</summary>
        private int musicVolume;

        /// <summary>
        /// Check whether we are playing the background music,
        /// therefore we wouldn't stop it every time a new
        /// type of music is required
        /// </summary>
        public bool IsPlayingBackgroundMusic { get { return this.backgroundMusic != null && this.backgroundMusic.IsPlaying; } }
        /// <summary>Return sound volume level</summary>
        public int SoundVolume { get { return soundVolume; } }
        /// <summary>Returns music volume level</summary>
        public int MusicVolume { get { return musicVolume; } }

        /// <summary>
        /// Loads all necessary files to load music and sound effects
        /// </summary>
        /// <param name="content"></param>
        /// <param name="engineFile"></param>
        /// <param name="waveBankFile"></param>
        /// <param name="soundBankFile"></param>
        public SoundWrapper(ContentManager content, string engineFile, string waveBankFile, string soundBankFile)
        {
            string path = content.RootDirectory + "/";

            this.soundVolume = 100;
            this.musicVolume = 100;

            engine = new AudioEngine(path + engineFile);
            waveBank = new WaveBank(engine, path + waveBankFile);
            soundBank = new SoundBank(engine, path + soundBankFile);
        }

        /// <summary>
        /// Plays the sound only once
        /// </summary>
        /// <param name="name"></param>
        public void PlayCue(string name)
        {
            soundBank.PlayCue(name);
        }

        /// <summary>
        /// Pauses the background music
        /// </summary>
        public void PauseMusic()
        {
            if (this.backgroundMusic != null)
                this.backgroundMusic.Pause();
        }

        /// <summary>
        /// Resumes the background music
        /// </summary>
        public void ResumeMusic()
        {
            if (this.backgroundMusic != null && this.backgroundMusic.IsPaused)
                this.backgroundMusic.Resume();
        }

        /// <summary>
        /// Plays back a preset audio clip
        /// </summary>
        /// <param name="name">The name of the simple audio clip located in the content pipeline</param>
        public void PlayMusic(string name)
        {
            this.backgroundMusic = soundBank.GetCue(name);
            this.backgroundMusic.Play();
        }

        /// <summary>
        /// Stops the background music
        /// </summary>
        public void StopMusic()
        {
            if (this.backgroundMusic != null && this.backgroundMusic.IsPlaying)
            {
                this.backgroundMusic.Stop(AudioStopOptions.Immediate);
                this.backgroundMusic = null;
            }
        }

        /// <summary>
        /// Sets sound effects volume
        /// </summary>
        /// <param name="volume"></param>
        public void SetSoundFXVolume(float volume)
        {
            this.engine.GetCategory("SoundFx").SetVolume(volume);
            this.soundVolume = (int)(volume * 100);
        }

        /// <summary>
        /// Sets background music volume
        /// </summary>
        /// <param name="volume"></param>
        public void SetMusicVolume(float volume)
        {
            this.engine.GetCategory("Music").SetVolume(volume);
            this.musicVolume = (int)(volume * 100);
        }

        /// <summary>
        /// Keeps the audio engine running
        /// </summary>
        public void Update()
        {
            engine.Update();
        }
    }
}
