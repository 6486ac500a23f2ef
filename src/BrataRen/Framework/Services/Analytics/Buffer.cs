/*
 * The GA buffers. Every event is kept, one JSON line each, in a plain file under the data folder
 * until the collector has answered "ok" for it, and is sent through HTTPAdapter, one event per
 * request. A failed event stays in the file and is sent again by a later KickQueue (GAnalytics
 * kicks the queue at every start). BufferSync sends the oldest event first and only one at a time,
 * so each Send also retries what failed before it; BufferAsync sends each new event at once, with
 * any number in flight, and retries failed ones at KickQueue or after a later success.
 */
namespace BrataRen.Framework.Services.Analytics
{
    using System.Collections.Generic;
    using UnityEngine;
    using Newtonsoft.Json;
    using BrataRen.Framework.Services.Analytics.Lib.File;

    public interface IBuffer
    {
        void Send(Event anEvent);
        void KickQueue();
        void Persist();
        void DestroyBuffer();
    }

    public class BufferSync : IBuffer
    {
        protected readonly List<Event> m_events = new List<Event>();
        private readonly List<Event> m_sending = new List<Event>();
        private readonly string m_path;
        private readonly GAConfig m_config;
        private readonly SceneAdapter m_adapter;
        private bool m_destroyed;

        public BufferSync(string fileName, GAConfig config, SceneAdapter adapter)
        {
            m_path = Application.persistentDataPath + "/" + fileName;
            m_config = config;
            m_adapter = adapter;

            LocalFileReader reader = new LocalFileReader(m_path);
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                if (line.Trim() != string.Empty)
                    m_events.Add(JsonConvert.DeserializeObject<Event>(line));
            }
            reader.Close();
        }

        protected virtual int MaxInFlight { get { return 1; } }

        public virtual void Send(Event anEvent)
        {
            m_events.Add(anEvent);
            Persist();
            KickQueue();
        }

        public void KickQueue()
        {
            foreach (Event anEvent in m_events.ToArray())
            {
                if (m_sending.Count >= MaxInFlight)
                    return;
                Post(anEvent);
            }
        }

        protected void Post(Event anEvent)
        {
            if (m_destroyed || m_sending.Contains(anEvent))
                return;

            m_sending.Add(anEvent);
            HTTPAdapter.SendEvent(m_adapter, m_config, anEvent, () =>
            {
                m_sending.Remove(anEvent);
                m_events.Remove(anEvent);
                Persist();
                KickQueue();
            }, () => m_sending.Remove(anEvent));
        }

        /// <summary>Rewrites the file through a .tmp copy, so a cut write never loses the queue.</summary>
        public void Persist()
        {
            LocalFileWriter writer = new LocalFileWriter(m_path + ".tmp");
            foreach (Event anEvent in m_events)
                writer.WriteLine(JsonConvert.SerializeObject(anEvent));
            writer.Close();
            System.IO.File.Move(m_path + ".tmp", m_path, true);
        }

        /// <summary>On quit: the queue is saved and nothing more is sent in this run.</summary>
        public void DestroyBuffer()
        {
            Persist();
            m_destroyed = true;
        }
    }

    public class BufferAsync : BufferSync
    {
        public BufferAsync(string fileName, GAConfig config, SceneAdapter adapter) : base(fileName, config, adapter)
        {
        }

        protected override int MaxInFlight { get { return int.MaxValue; } }

        public override void Send(Event anEvent)
        {
            m_events.Add(anEvent);
            Persist();
            Post(anEvent);
        }
    }
}
