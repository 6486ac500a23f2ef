/*
 * Plays effects and background music from clips named in the audio event map and follows the
 * player's sfx and music settings. Init loads each listed clip from Resources/Audio, creates a
 * single AudioPlayer GameObject and binds to game.sfx and game.bg in the gamedata context. Every
 * AudioSource lives on that object: index 0 is kept for music, and sources from index 1 up are
 * reused for effects, with a new one added when none is idle. Inst builds and initializes the
 * shared controller on first use, so the DataProvider service must already be registered by then.
 */
using System.Collections.Generic;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.Services;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services.Analytics;
using UnityEngine;
using UnityEngine.UI;
using System;
using Debug = UnityEngine.Debug;

namespace BrataRen.CityMerge.Audio
{
    public class AudioController : IProvider
    {

        private GameObject audioPlayer;
        private List<AudioSource> audioSources;
        /// <summary>
        /// Maps event IDs to clips; only clips that loaded are stored, so GetEffectClip returns
        /// null for any other ID.
        /// </summary>
        private Dictionary<string, AudioClip> audioEventMap;

        public static AudioController inst;
        private DataProvider dataProvider;

        /// <summary>
        /// Both flags stay true until a binding reports a change or ToggleAudio flips the sfx flag.
        /// </summary>
        private bool isSfxOn = true;
        private bool isMusicOn = true;

        BindingObject sfxBinding = new BindingObject();
        BindingObject musicBinding = new BindingObject();

        public static AudioController Inst
        {
            get
            {
                if (inst == null)
                {
                    inst = new AudioController();
                    inst.Init();
                }
                return inst;
            }
        }

        public void Init()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            
            AudioEventMapData eventMapData = dataProvider.GetAudioEventMap();

            audioEventMap = new Dictionary<string, AudioClip> ();
            // A missing file only logs a warning and is skipped; a repeated eventId makes
            // Dictionary.Add throw, which stops Init before the player object is created.
            foreach(var audioEvent in eventMapData.audioEvents)
            {
                AudioClip match = Resources.Load<AudioClip>("Audio/" + audioEvent.filename);
                
                if (match != null)
                {   
                    audioEventMap.Add(audioEvent.eventId, match);

                    Debug.Log(string.Format("Loaded file with eventId: {0} and name: {1}", audioEvent.eventId, audioEvent.filename));
                }
                
                else
                {
                    Debug.LogWarning(string.Format("Warning: Could not find audioclip with eventId: {0} and name: {1}", audioEvent.eventId, audioEvent.filename));
                }
            }
            

            audioPlayer = new GameObject("AudioPlayer");
            audioSources = new List<AudioSource>();

            // The first source created becomes index 0, which every music method uses directly.
            CreateNewSource();
            SetupBinding();
        }

        void SetupBinding()
        {
            sfxBinding.Init( "game.sfx", ContextManager.Inst[ "gamedata" ] );
            musicBinding.Init( "game.bg", ContextManager.Inst[ "gamedata" ] );

            // An sfx change only updates the flag, so effects that are already playing keep
            // playing.
            sfxBinding.RegisterValueChangedListener( ( obj ) =>
                {
                    isSfxOn = sfxBinding.GetValue<bool>();
                } );

            // A music change stops source 0 at once, or replays whatever clip PlayBackgroundMusic
            // last assigned to it.
            musicBinding.RegisterValueChangedListener( ( obj ) =>
                {
                    isMusicOn = musicBinding.GetValue<bool>();
                    if( !isMusicOn )
                        GiveBackgroundSource().Stop();
                    else
                        GiveBackgroundSource().Play();
                } );
        }

        /// <summary>
        /// Reflects the sfx flag only; the music setting is not considered.
        /// </summary>
        public bool IsMuted()
        {
            return isSfxOn == false;
        }

        /// <summary>
        /// Changes only the local flag; the next change to the game.sfx binding overwrites it.
        /// </summary>
        public void ToggleAudio()
        {
            isSfxOn = !isSfxOn;
        }

        AudioSource GiveBackgroundSource()
        {
            if( audioSources.Count > 0 )
                return audioSources[ 0 ];

            return CreateNewSource();
        }
        
        /// <summary>
        /// The scan starts at index 1 so effects never take the music source. Example: with sources
        /// 0 to 2, where 1 is playing and 2 is idle, source 2 is returned; if both were playing, a
        /// fourth source would be added.
        /// </summary>
        AudioSource GiveSource()
        {
            for( int s = 1; s < audioSources.Count; s++ )
            {
                if( audioSources[ s ].isPlaying == false )
                {
                    return audioSources[ s ];
                }
            }
            
            return CreateNewSource();
        }

        /// <summary>
        /// New sources are added as components on the one AudioPlayer object, and the list only
        /// grows until Destroy clears it.
        /// </summary>
        AudioSource CreateNewSource()
        {
            AudioSource src = audioPlayer.AddComponent<AudioSource>();
            audioSources.Add( src );

            return src;
        }

        void OnSfxSettingsChanged( object setting, object currentValue )
        {
            isSfxOn = (bool)currentValue;

            for (int s = 1; s < audioSources.Count; s++)
            {
                if (audioSources[s].loop)
                {
                    if (isSfxOn)
                        audioSources[s].Play();
                    else
                    {
                        audioSources[s].Stop();
                    }
                }
            }
            
        }

        /// <summary>
        /// Plays the effect.
        /// </summary>
        /// <param name="eventId">Audio event id.</param>
        /// <param name="isLooping">If set to <c>true</c> is looping.</param>
        public void PlayEffect(string eventId, bool isLooping = false, float pitch = 1f, float volume = 1f)
        {
        	// With sfx off the call is dropped, not queued; a looping effect keeps its source busy
        	// until it is stopped.
        	if( isSfxOn )
    		{
	            AudioClip effect = GetEffectClip(eventId);
	            if (effect != null)
	            {
	                AudioSource auSrc = GiveSource();
	                auSrc.volume = volume;
	                auSrc.loop = isLooping; 
	                auSrc.pitch = pitch;
	                auSrc.clip = effect;
	                auSrc.Play();
	            }
	        }
        }

        /// <summary>
        /// Stops only the first effect source whose clip matches, whether or not it is playing, and
        /// does nothing while sfx is off.
        /// </summary>
        public void StopEffect(string eventId)
        {
        	if( isSfxOn )
      		{
	            AudioClip effect = GetEffectClip(eventId);
	            if (effect != null)
	            {
	                for (int s = 1; s < audioSources.Count; s++)
	                {
	                    if (audioSources[s].clip == effect)
	                    {
	                        audioSources[s].Stop();
	                        break;
	                    }
	                }
	            }
	        }
        }

        /// <summary>
        /// Assigns the clip to source 0 even when music is off, so turning music on later through
        /// the binding plays this clip.
        /// </summary>
        public void PlayBackgroundMusic(string eventId, bool isLooping = true, float pitch = 1f, float volume = 1f)
        {
            AudioClip music = GetEffectClip(eventId);

            if (music != null)
            {
                AudioSource auSrc = audioSources[0];
                auSrc.volume = volume;
                
                auSrc.loop = isLooping;
                
                auSrc.pitch = pitch;
                auSrc.clip = music;

                if( isMusicOn )
                    auSrc.Play();
            }
        }

        /// <summary>
        /// Applies the settings to source 0 and stops it; the eventId only has to resolve to some
        /// clip, not to the one that is playing.
        /// </summary>
        public void StopBackgroundMusic(string eventId, bool isLooping = true, float pitch = 1f, float volume = 1f)
        {
            AudioClip music = GetEffectClip(eventId);

        	if (music != null)
        	{
                AudioSource auSrc = audioSources[0];
                auSrc.volume = volume;
                
                auSrc.loop = isLooping;
                
                auSrc.pitch = pitch;
                auSrc.clip = music;
                auSrc.Stop();
        	}


        }

        public void Awake()
        {

        }

        /// <summary>
        /// Start this instance.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        ///  Destroys the audio player.
        /// </summary>
        public void Destroy()
        {
            // The list is emptied before the GameObject holding the sources is destroyed; inst
            // still refers to this controller afterward.
            audioSources.Clear();
            UnityEngine.Object.Destroy(audioPlayer);
        }

        /// <summary>
        /// Logs a warning and returns null for an unknown ID; every caller here checks for null
        /// before using the clip.
        /// </summary>
        public AudioClip GetEffectClip(string eventId)
        {
            if (!audioEventMap.ContainsKey(eventId))
            {
                Debug.LogWarning(string.Format("Warning: Audio with eventId:D {0} is not found.", eventId));
                return null;
            }
            
            return audioEventMap[eventId];
        }

    }
}
