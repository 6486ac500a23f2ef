/*
 * Records one app run's installs, logins, custom events, revenue and attribution, and hands each
 * event to a buffer that persists and sends it. The constructor's order matters: the scene adapter
 * is created first because the buffer and the attribution sender are given it, then the buffer,
 * then the session, then a one-time install event and a login event. Every event is built by
 * EventFactory from the current session and config. Attribution alone bypasses the buffer and goes
 * straight through HTTPAdapter. SceneAdapter calls back on pause and quit: pausing closes the
 * session, resuming opens one, and a resumed session with a new index logs in again. All instances
 * share one static DictionaryFile as their store.
 */
namespace BrataRen.Framework.Services.Analytics
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using BrataRen.Framework.Services.Analytics.Lib.File;
    using Newtonsoft.Json;

    /// <summary>
    /// GAnalytics interface intended to be used by other modules in the architecture.
    /// </summary>
    public class GAnalytics
    {
        /// <summary>
        /// GA Persistence database file name.
        /// </summary>
        private const string FILENAME = "gram_analytics_store";

        /// <summary>
        /// GA buffer database file name.
        /// </summary>
        private const string BUFFER_FILENAME = "gram_analytics_buffer";

        /// <summary>
        /// Key in the shared store that marks the install event as sent. HasSentInstallBefore only
        /// checks that the key is present, so the stored value itself is never read.
        /// </summary>
        private const string IS_INSTALL_SENT = "installSent";

        /// <summary>
        /// Scene entry point adapter, intended to provide an interface to listen to basic app life
        /// cycle control events.
        /// </summary>
        private SceneAdapter m_adapter;

        /// <summary>
        /// GAnalytics orhpan GameObject, that is never destroyed and was not automatically generated
        /// by a scene.
        /// This game object is intended to host all SceneAdapter component.
        /// </summary>
        private GameObject m_object;

        /// <summary>
        /// Buffer used to persist, and delegate to another object the sending of data to the GA backend.
        /// GA Anayltics data policy is based on the server assumption of a reliable buffer. The main
        /// functionality of a buffer is to persist data in case of a fail in a backend request. The
        /// main issue with an asynchronous buffer interface is race condition and memory persistence
        /// when the application is shutdown before a later async result reaches the buffer caller.
        /// This buffer fixes this problem by totally delegating data request responsability to a blocking
        /// object.
        /// </summary>
        private IBuffer m_buffer;

        /// <summary>
        /// Holds the current mode of which GAnalytics is running. Key aspects used by this modlue are DEBUG
        /// mode and RELEASE mode.
        /// </summary>
        private Mode m_mode;

        /// <summary>
        /// Holds the current session opened by this module.
        /// Being GAnalytics Session a session controlled by
        /// the life cycle of the APPLICATION and defied as a
        /// calculation of minutes played.
        /// </summary>
        private Session m_session;

        /// <summary>
        /// Global GAnalytics configuration.
        /// </summary>
        private GAConfig m_config;

        /// <summary>
        /// Holds the last application running state, intended to be used for pause/resume mechanism procedures.
        /// </summary>
        private bool m_isPaused;

        /// <summary>
        /// Holds the last session index that was closed. This variable is used in the pause/resume
        /// mechanism to provide a way to know if the user needs to be registered with a new login.
        /// </summary>
        private long m_lastIndex = -1;

        /// <summary>
        /// Persists game state between sessions. This variable is shared between all GAnalytics instance.
        /// </summary>
        private static DictionaryFile m_storage = new DictionaryFile(FILENAME);

        /// <summary>
        /// InitBuffer reads bufferType through this property, so m_config must be assigned before
        /// InitBuffer runs, as the constructor does.
        /// </summary>
        public GAConfig config
        {
            get
            {
                return m_config;
            }
        }

        /// <summary>
        /// The steps run in a fixed order. InitAdapter must come before InitBuffer, because the
        /// buffer is given m_adapter. InitBuffer must come before any Track call, because SendEvent
        /// uses m_buffer. InitSession must come before TrackInstall and TrackLogin, because
        /// GetEvent passes m_session. InitSession cannot log the first login itself, since
        /// m_lastIndex is still -1, so the constructor tracks it explicitly.
        /// </summary>
        public GAnalytics(GAConfig config)
        {
            m_mode = config.Mode;
            m_config = config;
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Initializing Contoso Analytics with Debug.");
            
            /* Step 01: Initialize app entry point scene adapater. */
            InitAdapter();

            /* Step 02: Initialize GA data buffer asynchronous transfer. */
            InitBuffer();

            /* Step 03: Starts a new GA session. */
            InitSession();

            /* Intended to send only one time per installation */
            if (!HasSentInstallBefore())
                TrackInstall();

            /* Embodies the event login functionaliy. */
            TrackLogin();
        }

        public void TrackEvent(string i_eventType, Dictionary<string, string> i_parameters)
        {
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Tracking Event.");

            // Copies the caller's parameters into a new dictionary. A null argument therefore
            // becomes an empty payload, and later changes to the caller's dictionary do not affect
            // the event.
            Dictionary<string, string> parameter = new Dictionary<string, string>();

            if (i_parameters != null)
            {
                foreach (var kvp in i_parameters)
                {
                    parameter.Add(kvp.Key, kvp.Value);
                }
            }

            // A plain event carries the caller's event type as its name and always an amount of 0.
            Event anEvent = GetEvent(EventType.EVENT, parameter, i_eventType, 0);

            SendEvent(anEvent);
        }

        public void TrackRevenue(int i_amount, Dictionary<string, string> i_parameters)
        {
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Tracking Revenue.");

            // Client revenue and server revenue share createRevenueEvent and differ only in the
            // EventType passed.
            Event anEvent = createRevenueEvent(EventType.REVENUE, i_amount, i_parameters);

            SendEvent(anEvent);
        }

        /// <summary>
        /// Builds a SERVER_REVENUE event the same way TrackRevenue does, but returns it without
        /// sending it through the buffer.
        /// </summary>
        public Event CreateServerRevenueEvent(int i_amount, Dictionary<string, string> i_parameters)
        {
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Creating Server Revenue Event.");

            return createRevenueEvent(EventType.SERVER_REVENUE, i_amount, i_parameters);
        }

        /// <summary>
        /// Copies the parameters the same way TrackEvent does, but passes a null event name and the
        /// given amount. For example, TrackRevenue(99, null) yields a REVENUE event with an empty
        /// payload and amount 99.
        /// </summary>
        private Event createRevenueEvent(EventType i_eventType, int i_amount, Dictionary<string, string> i_parameters)
        {
            Dictionary<string, string> parameter = new Dictionary<string, string>();

            if (i_parameters != null)
            {
                foreach (var kvp in i_parameters)
                {
                    parameter.Add(kvp.Key, kvp.Value);
                }
            }

            return GetEvent(i_eventType, parameter, null, i_amount);
        }

        public void TrackAttribution(string i_attributionId, string i_idfa, string i_userId)
        {
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Tracking Attribution.");

            // Attribution is an ordinary EVENT named "id_mapping" whose payload holds the
            // attribution id, the idfa and a fixed platform value.
            Event attributionEvent = GetEvent(
                EventType.EVENT,
                new Dictionary<string, string>
                {
                    { "adid", i_attributionId },
                    { "idfa", i_idfa },
                    { "platform", "android" }
                },
                "id_mapping",
                0
            );

            // Attribution goes straight to HTTPAdapter instead of m_buffer. A failed send is only
            // logged in DEBUG mode and is not queued again here.
            SendAttribution(attributionEvent);
        }

        private void TrackInstall()
        {
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Tracking install.");

            Event installEvent = GetEvent(EventType.INSTALL, null, null, 0);

            // The install flag is written with flush set to true right after the event is handed
            // to the buffer, so it reaches disk at once. From then on, HasSentInstallBefore stops
            // TrackInstall from running in any later launch, whatever happens to the send.
            SendEvent(installEvent);
                
	        /* Removing duplications. */
            m_storage.SetBool(IS_INSTALL_SENT, true, true);
        }

        /// <summary>
        /// Runs once from the constructor, and again from InitSession each time a resumed session
        /// gets a session index different from the last closed one.
        /// </summary>
        private void TrackLogin()
        {
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Tracking login.");

            Event loginEvent = GetEvent(EventType.LOGIN, null, null, 0);

            SendEvent(loginEvent);
        }

        /// <summary>
        /// Every buffered event passes through here. The serialized event is logged in every mode,
        /// not only in DEBUG mode.
        /// </summary>
        private void SendEvent(Event anEvent)
        {
	        Debug.Log("Sending event: " + JsonConvert.SerializeObject(anEvent));
            m_buffer.Send(anEvent);
        }

        private void SendAttribution(Event i_attributionEvent)
        {
            Debug.Log("Sending attribution: " + JsonConvert.SerializeObject(i_attributionEvent));

            HTTPAdapter.SendAttribution(m_adapter, m_config, i_attributionEvent, () =>
            {
                if (m_mode == Mode.DEBUG)
                    Debug.Log("[GA] Attribution sending results in success.");
            }, () =>
            {
                if (m_mode == Mode.DEBUG)
                    Debug.Log("[GA] Attribution sending results in fail.");
            });
        }

        /// <summary>
        /// m_session is null between KillSession on pause and InitSession on resume. Events tracked
        /// in that window therefore give EventFactory a null session.
        /// </summary>
        private Event GetEvent(EventType i_type, Dictionary<string, string> i_payload, string i_eventName, int i_amount)
        {
            return EventFactory.CreateEvent(m_session, i_type, i_payload, i_eventName, i_amount, m_config);
        }

        /// <summary>
        /// Only the key's presence counts, so storing false under IS_INSTALL_SENT would still mark
        /// the install as sent.
        /// </summary>
        private bool HasSentInstallBefore()
        {
            return m_storage.HasKey(IS_INSTALL_SENT);
        }

        /// <summary>
        /// Repeated notifications of the same state are ignored by comparing against m_isPaused.
        /// That way, two pause calls in a row do not close the session twice, and a resume without
        /// a prior pause does not reopen it.
        /// </summary>
        private void OnApplicationPause(bool pauseState)
        {
            if (pauseState == m_isPaused)
                return;

            if (pauseState == true)
                KillSession();
            else
                InitSession();
            
            m_isPaused = pauseState;
        }

        /// <summary>
        /// m_lastIndex stays -1 until a session has been closed in this instance, so the
        /// constructor's first session never counts as new. Example: the session closed on pause
        /// had index 4. Session reuses 4 for a quick resume, so there is no login. After a longer
        /// gap it moves to 5, so TrackLogin runs.
        /// </summary>
        private bool IsANewSession()
        {
            return m_lastIndex != m_session.GetIndex() && m_lastIndex != -1L;
        }

        private void OnApplicationQuit()
        {
            Terminate();
        }

        /// <summary>
        /// The session is closed and the store written before the buffer and the adapter are
        /// destroyed. Write runs here even when no session is open, such as quitting while paused,
        /// so values stored without flush are still saved.
        /// </summary>
        private void Terminate()
        {
            KillSession();
            m_storage.Write();
            m_buffer.DestroyBuffer();
            DestroyAdapter();
        }

        /* Session  handling. */
        private void InitSession()
        {
            // Closes any open session first, so its end time is stored and m_lastIndex updated
            // before the new Session reads the store.
            if (m_session != null)
                KillSession();
            
            // The Session constructor decides from the stored end time whether to continue the
            // previous index or start the next one.
            m_session = new Session(m_storage);
            
            Debug.Log("<color=yellow>[GA] Creating session.</color>");
            
            if (IsANewSession() == true)
            {
                Debug.Log("<color=yellow>[GA] Session is a new session, tracking new login.</color>");
                TrackLogin();
            }
        }

        /// <summary>
        /// m_lastIndex is captured before the session is dropped, so that IsANewSession can compare
        /// it against the next session's index.
        /// </summary>
        private void KillSession()
        {
            if (m_session != null)
            {
                m_lastIndex = m_session.GetIndex();
                m_session.EndSession();
                m_storage.Write();
                m_session = null;
            }
        }

        /* Buffer  handling. */
        private void InitBuffer()
        {
            // A buffer being replaced is persisted first, so queued events are not lost.
            if (m_buffer != null)
                KillBuffer();

            // BufferType.ASYNC selects BufferAsync. Any other value selects BufferSync. Both get
            // the same file name, config and adapter.
            if (config.bufferType == BufferType.ASYNC)
                m_buffer = new BufferAsync(BUFFER_FILENAME, m_config, m_adapter);
            else
                m_buffer = new BufferSync(BUFFER_FILENAME, m_config, m_adapter);

            m_buffer.KickQueue();
        }
        
        private void KillBuffer()
        {
            if (m_buffer != null)
            {
                m_buffer.Persist();
                m_buffer = null;
            }
        }    

        /* Adapter handling. */
        private void InitAdapter()
        {
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Initializing scene adapter.");
            
            // A new GameObject that hosts the SceneAdapter component. DestroyAdapter destroys it
            // again on termination.
            m_object = new GameObject("_gram_analytics");
            // The private OnApplicationPause and OnApplicationQuit methods are registered with the
            // adapter right after the component is added. The adapter's pause and quit events are
            // the only way they get called.
            m_adapter = m_object.AddComponent<SceneAdapter>();
            
            /* Configures the adapter and register listeners to trigger pause and resume methods of this module. */
            m_adapter.Configurate(m_mode).AddListeners(OnApplicationPause, OnApplicationQuit);
        }
        
        /// <summary>
        /// Listeners are removed before the GameObject is destroyed, so no further pause or quit
        /// callbacks reach this instance.
        /// </summary>
        private void DestroyAdapter()
        {
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Destroying scene adapter.");

            m_adapter.RemoveListeners();
            UnityEngine.Object.Destroy(m_object);
        }
    }
}
