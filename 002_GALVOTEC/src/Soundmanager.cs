/*
 * Plays music and sound effects through XACT. SoundManager owns two music players and one effect
 * player and routes calls to them. New music alternates between the two music players, and a flag
 * records which one started last so that stop, pause and resume act on it. Each SoundPlayer has
 * its own audio engine and cue, and fades by changing its Default category volume by one step per
 * Rootine call, so Rootine must run every frame for fades and fade-out stops to happen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace GALVOTEC
{
    static class SoundManager
    {
        private static SoundPlayer BGMPlayer1;
        private static SoundPlayer BGMPlayer2;
        private static SoundPlayer SEPlayer;
        /// <summary>
        /// True means BGMPlayer1 was started last. Before any PlayBGM it is false, so stop, pause
        /// and resume go to BGMPlayer2, whose cue is still null.
        /// </summary>
        private static bool IsUsingPlayer1 = false;
        public static void Initialize()
        {
            BGMPlayer1 = new SoundPlayer("Content\\bgm\\Audio.xgs", "Content\\bgm\\Wave Bank.xwb", "Content\\bgm\\Sound Bank.xsb");
            BGMPlayer2 = new SoundPlayer("Content\\bgm\\Audio.xgs", "Content\\bgm\\Wave Bank.xwb", "Content\\bgm\\Sound Bank.xsb");
            SEPlayer = new SoundPlayer("Content\\bgm\\Audio.xgs", "Content\\bgm\\Wave Bank 2.xwb", "Content\\bgm\\Sound Bank 2.xsb");
        }
        public static Cue PlaySE(string name)
        {
            return SEPlayer.PlaySE(name);
        }
        public static void PlayBGM(string name, int milisecond)
        {
            // First call: the flag is false, so BGMPlayer1 plays and the flag becomes true; the
            // next call uses BGMPlayer2. The player that was already playing is not stopped here.
            SoundPlayer NewPlayer = (IsUsingPlayer1) ? BGMPlayer2 : BGMPlayer1;
            IsUsingPlayer1 = !IsUsingPlayer1;
            NewPlayer.PlayBGM(name, milisecond);
        }
        public static void StopBGM(int milisecond)
        {
            SoundPlayer NowPlayer = (IsUsingPlayer1) ? BGMPlayer1 : BGMPlayer2;
            NowPlayer.StopBGM(milisecond);
        }
        public static void Rootine()
        {
            BGMPlayer1.Rootine();
            BGMPlayer2.Rootine();
            SEPlayer.Rootine();
        }
        public static void ResumeBGM()
        {
            SoundPlayer NowPlayer = (IsUsingPlayer1) ? BGMPlayer1 : BGMPlayer2;
            NowPlayer.ResumeBGM();
        }
        public static void PauseBGM()
        {
            SoundPlayer NowPlayer = (IsUsingPlayer1) ? BGMPlayer1 : BGMPlayer2;
            NowPlayer.PauseBGM();
        }

    }
    //コード外部から直接about・noしない
    class SoundPlayer
    {
        //--------------variable--------------------------
        private AudioEngine audioEngine;
        private WaveBank waveBank;
        private SoundBank soundBank;
        private AudioCategory audioCategory;
        private Cue cue;
        /// <summary>
        /// Fade length in frames; 0 means no fade, so PlayBGM starts the track at full volume.
        /// </summary>
        private int fadeFrame; //trans時はfade、-1なら常にvol1
        private int passedFrame; //trans時は経過
        private bool StopFlag;
        //--------------method--------------------------
        public SoundPlayer(string audio, string wave, string sound)
        {
            // Each player has its own engine, so its Default category volume fades independently
            // of the other players.
            audioEngine = new AudioEngine(audio);
            soundBank = new SoundBank(audioEngine, sound);
            if (wave == "Content\\bgm\\Wave Bank.xwb")
            {
                // This bank is opened as a streaming bank (offset 0, packet size 16), and the
                // engine is updated once before any cue uses it.
                waveBank = new WaveBank(audioEngine, wave, 0, 16);
                audioEngine.Update();
            }
            else
            {
                waveBank = new WaveBank(audioEngine, wave);
            }
            audioCategory = audioEngine.GetCategory("Default");
            cue = null;
            passedFrame = 0;
            fadeFrame = 0;
            StopFlag = false;
        }
        public void Rootine()
        {
            audioEngine.Update();
            if (StopFlag)
            {
                if (passedFrame < fadeFrame)
                {
                    // Fade-out: with fadeFrame 60, after 30 frames the volume is 1 - 30/60 = 0.5.
                    // Once passedFrame reaches fadeFrame the cue is stopped, and it is stopped
                    // again on every later call while StopFlag stays set.
                    audioCategory.SetVolume(1.0f - (float)passedFrame / fadeFrame);
                    passedFrame++;
                }
                else
                {
                    cue.Stop(AudioStopOptions.Immediate);
                }
            }
            else
            {
                if (passedFrame < fadeFrame)
                {
                    // Fade-in counterpart: the volume rises by 1/fadeFrame per call.
                    audioCategory.SetVolume((float)passedFrame / fadeFrame);
                    passedFrame++;
                }
            }
        }
        public Cue PlaySE(string name)
        {
            // Each new effect replaces cue, and it is returned so the caller can control that one
            // sound.
            cue = soundBank.GetCue(name);
            cue.Play();
            return cue;
        }
        public void PlayBGM(string name, int milisecond)
        {
            // Only this player's own previous track is cut off at once.
            if (cue != null && cue.IsPlaying)
            {
                cue.Stop(AudioStopOptions.Immediate);
            }
            cue = soundBank.GetCue(name);
            cue.Play();
            StopFlag = false;
            // Converts milliseconds to frames: 500 ms with an FPS constant of 60 gives 0.5 * 60 =
            // 30 frames, and the cast truncates any fraction.
            fadeFrame = (int)((float)milisecond / 1000 * Constants.ConstDict["FPS"]);
            passedFrame = 0;
            // An earlier fade-out may have left the volume low; a fade-in starts from silence.
            audioCategory.SetVolume(fadeFrame == 0 ? 1.0f : 0.0f);
        }
        public void StopBGM(int milisecond)
        {
            if (cue == null)
            {
                // Nothing has been played on this player yet, so there is nothing to fade.
                return;
            }
            StopFlag = true;
            fadeFrame = (int)((float)milisecond / 1000 * Constants.ConstDict["FPS"]);
            passedFrame = 0;
        }
        public void ResumeBGM()
        {
            if (cue != null && cue.IsPlaying)
            {
                cue.Resume();
            }
        }
        public void PauseBGM()
        {
            if (cue != null && cue.IsPlaying)
            {
                cue.Pause();
            }
        }

    }
}
