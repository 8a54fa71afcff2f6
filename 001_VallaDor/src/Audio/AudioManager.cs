/*
 * Loads the game's audio through the XNA audio engine and plays music, ambient, plain and
 * 3D-positioned cues. Initialize creates the engine, wave bank and sound bank and reads the Game,
 * Music and Menus categories, whose volumes the MusicVolume and EffectsVolume properties drive.
 * Positioned and actor-attached sounds are not started when requested: they are queued as
 * TSoundData entries with an id, and Update starts, moves and removes them against the listener
 * that UpdateListener places. Music and ambient each keep one current cue. FadeGameCategory sets a
 * target that Update approaches, so Update must run every frame for queued sounds to start and
 * fades to progress.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Controllers;

namespace VallaDor.Audio
{
    /// <summary>
    /// Stores all the audio api and all the audio resources
    /// </summary>
    public class AudioManager
    {
        /// <summary>
        /// Stays null until Initialize creates it, so the volume setters and Update check it before
        /// touching categories or cues.
        /// </summary>
        protected AudioEngine m_AudioEngine;

        protected WaveBank m_WaveBank;
        protected SoundBank m_SoundBank;
        /// <summary>
        /// Incremented before each use, so the first id handed out is 1; -1 is returned instead
        /// when nothing was queued.
        /// </summary>
        protected int m_iLastSoundId;

        protected AudioCategory m_GameCategory;
        protected AudioCategory m_MusicCategory;
        protected AudioCategory m_MenuCategory;
        /// <summary>
        /// The one music cue currently playing; PlayMusic compares its Name with the requested
        /// track to avoid restarting it.
        /// </summary>
        protected Cue m_MusicCue;
        protected Cue m_AmbientCue;

        /// <summary>
        /// The value is stored even before Initialize, and Initialize applies it to the Music
        /// category at startup.
        /// </summary>
        public float MusicVolume {
            get { return m_fMusicVolume; }
            set 
            { 
                m_fMusicVolume = value; 
                if (m_AudioEngine != null)
                    m_MusicCategory.SetVolume(m_fMusicVolume); 
            } 
        }
        /// <summary>
        /// One value drives both the Game and Menus categories.
        /// </summary>
        public float EffectsVolume {
            get { return m_fEffectsVolume; }
            set
            {
                m_fEffectsVolume = value;
                if (m_AudioEngine != null)
                {
                    m_GameCategory.SetVolume(m_fEffectsVolume);
                    m_MenuCategory.SetVolume(m_fEffectsVolume);
                }
            }
        }

        //listener properties
        protected AudioListener m_AudioListener = new AudioListener();

        /// <summary>
        /// Queue of 3D sounds, both waiting to start and already playing. TSoundData is a struct,
        /// so any change to an entry's own fields must be written back by index.
        /// </summary>
        protected List<TSoundData> m_PositionedCues = new List<TSoundData>();

        /// <summary>
        /// Default volumes, pushed to the categories by Initialize.
        /// </summary>
        protected float m_fMusicVolume = 0.6f;
        protected float m_fEffectsVolume = 1.0f;

        /// <summary>
        /// Current fade factor; the Game category volume is EffectsVolume times this value.
        /// </summary>
        protected float m_fFadeGameCategory = 1.0f;
        /// <summary>
        /// Value the fade factor is moving toward.
        /// </summary>
        protected float m_fFadeGameCategoryTarget = 1.0f;
        /// <summary>
        /// Remaining fade time in seconds; Update clamps it to 0..1, and 0 means no fade is
        /// running.
        /// </summary>
        protected float m_fFadeGameCategoryTime = 0.0f;

        /// <summary>
        /// Default constructor
        /// </summary>
        public AudioManager()
        {

        }

        /// <summary>
        /// Engine Initialize method
        /// </summary>
        public void Initialize(string dataFileXGS, string waveBank, string soundBank)
        {
            // Only NoAudioHardwareException is caught. If the engine cannot be created,
            // m_AudioEngine and the banks stay null, and the rest of the class does nothing rather
            // than throwing.
            try
            {
                //load the audio api
                m_AudioEngine = new AudioEngine(dataFileXGS);
                m_WaveBank = new WaveBank(m_AudioEngine, waveBank);
                if (m_WaveBank != null)
                    m_SoundBank = new SoundBank(m_AudioEngine, soundBank);

                //get the categories
                m_GameCategory = m_AudioEngine.GetCategory("Game");
                m_MusicCategory = m_AudioEngine.GetCategory("Music");
                m_MenuCategory = m_AudioEngine.GetCategory("Menus");
                // Pushes the stored volumes so values set through the properties before Initialize
                // take effect.
                m_GameCategory.SetVolume(m_fEffectsVolume);
                m_MusicCategory.SetVolume(m_fMusicVolume);
                m_MenuCategory.SetVolume(m_fEffectsVolume);

            }
            catch (NoAudioHardwareException ex)
            {
                // After logging, the manager carries on silently: the play methods check
                // m_SoundBank and return -1 or null.
                Log.LogError("Failed to create AudioManager class: " + ex.ToString());
            }
        }

        /// <summary>
        /// Updates the audio listener by world params
        /// </summary>
        /// <param name="world"></param>
        public virtual void UpdateListener(World world)
        {
            // Only the first player controller acts as the listener. With no controllers, the
            // listener keeps its previous values.
            if (world.PlayerControllers.Count > 0)
            {
                PlayerController pc = world.PlayerControllers[0];
                // A controller with a pawn hears from the pawn's transform and velocity; otherwise
                // it hears from its own.
                if (pc.Pawn != null)
                {
                    Matrix m = pc.Pawn.WorldMatrix;
                    m_AudioListener.Position = m.Translation;
                    m_AudioListener.Forward = m.Forward;
                    m_AudioListener.Up = m.Up;
                    m_AudioListener.Velocity = pc.Pawn.LinearVelocity;

                }
                else
                {
                    Matrix m = pc.WorldMatrix;
                    m_AudioListener.Position = m.Translation;
                    m_AudioListener.Forward = m.Forward;
                    m_AudioListener.Up = m.Up;
                    m_AudioListener.Velocity = pc.LinearVelocity;
                }
            }
        }

        /// <summary>
        /// Engine update method
        /// </summary>
        /// <param name="fDeltaSeconds"></param>
        public void Update(float fDeltaSeconds)
        {
            // Without an engine the queue is never processed and no fade runs.
            if (m_AudioEngine != null)
            {
                TSoundData td;
                // The index is advanced by hand in each branch so that RemoveAt does not skip the
                // entry that slides into slot i.
                for (int i = 0; i < m_PositionedCues.Count; )
                {
                    // td is a copy of the struct. The Emitter it holds is an object, so emitter
                    // updates apply directly, while Ticks and SoundCue must be stored back into
                    // the list.
                    td = m_PositionedCues[i];
                    // Entries attached to an actor follow its position, orientation and velocity
                    // every frame; fixed-position entries keep their emitter as given.
                    if (td.EmitterActor != null)
                    {
                        Matrix m = td.EmitterActor.WorldMatrix;
                        td.Emitter.Position = m.Translation;
                        td.Emitter.Forward = m.Forward;
                        td.Emitter.Up = m.Up;
                        td.Emitter.Velocity = td.EmitterActor.LinearVelocity;
                    }

                    // A new entry arrives with Ticks = 1. The first Update lowers it to 0, and the
                    // second creates and plays the cue, so a queued sound starts one frame after
                    // the request.
                    if (td.Ticks > 0)
                    {
                        td.Ticks--;
                        m_PositionedCues[i] = td;
                        i++;
                    }
                    else if (td.SoundCue == null)
                    {
                        // The 3D settings are applied before Play so the cue starts at the
                        // emitter's position.
                        td.SoundCue = m_SoundBank.GetCue(td.CueName);
                        td.SoundCue.Apply3D(m_AudioListener, td.Emitter);
                        td.SoundCue.Play();
                        m_PositionedCues[i] = td;
                        i++;
                    }
                    else if (td.SoundCue.IsStopped == true)
                    {
                        // Finished cues leave the queue, and their ids become unknown to
                        // StopSound; i is not advanced.
                        m_PositionedCues.RemoveAt(i);
                    }
                    else
                    {
                        //catch this because in the editor this can fail on playtesting
                        //when the world geometry is no longer there and the audio engine crashes
                        try
                        {
                            // Re-applies positioning every frame so a moving emitter or listener
                            // is heard correctly.
                            td.SoundCue.Apply3D(m_AudioListener, td.Emitter);
                        }
                        catch { }
                        i++;
                    }
                }


                //handle game fading
                if (m_fFadeGameCategoryTime > 0.0f)
                {
                    // Counts the fade time down by the frame delta, never below 0.
                    m_fFadeGameCategoryTime = MathHelper.Clamp(m_fFadeGameCategoryTime - fDeltaSeconds, 0, 1);
                    // Blends the current factor toward the target by 1 - remaining time. Because
                    // each frame starts from the already-moved value, the approach is not linear,
                    // and it lands exactly on the target when the time reaches 0. Example: fading
                    // 1 → 0.2 sets time 0.8; a 0.1 s frame leaves 0.7, and the factor becomes 1 +
                    // (0.2 - 1) × 0.3 = 0.76.
                    m_fFadeGameCategory = MathHelper.Lerp(m_fFadeGameCategory, m_fFadeGameCategoryTarget, 1.0f - m_fFadeGameCategoryTime);

                    // The fade scales the effects volume rather than replacing it.
                    m_GameCategory.SetVolume(m_fEffectsVolume * m_fFadeGameCategory);
                }

                //let the engine update the logic
                m_AudioEngine.Update();
            }
        }

        /// <summary>
        /// Plays a cue with no position and returns no handle, so it cannot be stopped through this
        /// class. Does nothing without a sound bank.
        /// </summary>
        public void PlayCue(string cueName)
        {
            if (m_SoundBank != null)
                m_SoundBank.PlayCue(cueName);
        }

        /// <summary>
        /// Returns a new cue that has not been started, or null when no sound bank was loaded.
        /// </summary>
        public Cue GetSoundCue(string cueName)
        {
            if (m_SoundBank != null)
                return m_SoundBank.GetCue(cueName);
            return null;
        }

        /// <summary>
        /// Queues a sound at a fixed place and returns its id for StopSound, or -1 without a sound
        /// bank. Update starts it later.
        /// </summary>
        public int PlayPositionedCue(string cueName, Vector3 position, Vector3 forward, Vector3 up)
        {
            int iSoundId = -1;
            if (m_SoundBank != null)
            {
                TSoundData td = new TSoundData();
                m_iLastSoundId++; iSoundId = m_iLastSoundId;

                td.Id = iSoundId;
                td.CueName = cueName;
                td.Emitter = new AudioEmitter();
                td.Emitter.Position = position;
                td.Emitter.Forward = forward;
                td.Emitter.Up = up;
                td.Ticks = 1;
                m_PositionedCues.Add(td);
            }
            return iSoundId;
        }

        /// <summary>
        /// Queues a sound that follows the actor each frame. With a null actor the emitter stays at
        /// the origin.
        /// </summary>
        public int PlayActorCue(string cueName, Actor actor)
        {
            int iSoundId = -1;
            if (m_SoundBank != null)
            {
                TSoundData td = new TSoundData();
                m_iLastSoundId++; iSoundId = m_iLastSoundId;

                td.Id = iSoundId;
                td.CueName = cueName;
                td.EmitterActor = actor;
                td.Emitter = new AudioEmitter();
                td.Emitter.Position = actor != null ? actor.Location : Vector3.Zero;
                td.Ticks = 1;
                m_PositionedCues.Add(td);
            }
            return iSoundId;
        }

        /// <summary>
        /// An entry still waiting to start is just removed, so it never plays; a started one is cut
        /// off immediately. An id of -1 or an unknown id changes nothing.
        /// </summary>
        public void StopSound(int id)
        {
            if (id != -1)
            {
                for (int i = 0; i < m_PositionedCues.Count; i++)
                {
                    if (m_PositionedCues[i].Id == id)
                    {
                        if (m_PositionedCues[i].SoundCue != null)
                            m_PositionedCues[i].SoundCue.Stop(AudioStopOptions.Immediate);

                        m_PositionedCues.RemoveAt(i);
                        break;
                    }
                }
            }
        }
          
        /// <summary>
        /// Play a music track
        /// </summary>
        /// <param name="trackName"></param>
        public void PlayMusic(string trackName)
        {
            //stop the values
            if (m_MusicCue == null || m_MusicCue.Name != trackName)
            {
                // Reached only when no music is playing or a different track is asked for, so
                // requesting the current track again leaves it playing uninterrupted.
                StopMusic();
                // Null without a sound bank, which leaves no music playing.
                m_MusicCue = this.GetSoundCue(trackName);
                if (m_MusicCue != null)
                    m_MusicCue.Play();
            }
        }

        /// <summary>
        /// Stop the current played music
        /// </summary>
        public void StopMusic()
        {
            if (m_MusicCue != null)
            {
                // AsAuthored lets the cue end as its sound design specifies, unlike the immediate
                // stop in StopSound.
                m_MusicCue.Stop(AudioStopOptions.AsAuthored);
                m_MusicCue = null;
            }
        }

        public void PlayAmbientSound(string soundName)
        {
            // Unlike PlayMusic, this always restarts, even for the name already playing.
            StopAmbientSound();
            m_AmbientCue = this.GetSoundCue(soundName);
            if (m_AmbientCue != null)
                m_AmbientCue.Play();
        }

        public void StopAmbientSound()
        {
            if (m_AmbientCue != null)
            {
                m_AmbientCue.Stop(AudioStopOptions.AsAuthored);
                m_AmbientCue = null;
            }
        }

        /// <summary>
        /// Fades the game category values
        /// </summary>
        /// <param name="fTarget"></param>
        /// <param name="bInmediate"></param>
        public void FadeGameCategory(float fTarget, bool bInmediate)
        {
            // An immediate change sets the factor and target together and zeroes the time, so
            // Update has no fade left to run.
            if (bInmediate)
            {
                m_fFadeGameCategoryTime = 0.0f;
                m_fFadeGameCategory = fTarget;
                m_fFadeGameCategoryTarget = fTarget;
                m_GameCategory.SetVolume(m_fEffectsVolume * m_fFadeGameCategory);
            }
            else
            {
                m_fFadeGameCategoryTarget = fTarget;
                // The fade time equals the distance to cover, so 1 → 0.5 takes about 0.5 s and 1 →
                // 0 about 1 s. Update clamps the time to 1 s.
                m_fFadeGameCategoryTime = System.Math.Abs(fTarget - m_fFadeGameCategory);
            }
        }


        #region Helper Structs

        /// <summary>
        /// Stores the data of a positioned sound
        /// </summary>
        public struct TSoundData
        {
            /// <summary>
            /// Handle returned by the play methods and matched by StopSound.
            /// </summary>
            public int Id;
            public string CueName;
            /// <summary>
            /// Null until Update creates and starts the cue.
            /// </summary>
            public Cue SoundCue;
            public AudioEmitter Emitter;
            /// <summary>
            /// Null for fixed-position sounds, whose emitter never moves.
            /// </summary>
            public Actor EmitterActor;
            /// <summary>
            /// Number of Update calls left before the cue is created.
            /// </summary>
            public int Ticks;
        }
        #endregion
    }
}
