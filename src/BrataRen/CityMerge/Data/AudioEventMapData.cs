/*
 * The sound of each audio event id: a clip file under Resources/Audio (Data/audioEventMap).
 */
using System;

namespace BrataRen.CityMerge.Data
{
    [Serializable]
    public class AudioEventMapData
    {
        public AudioEvent[] audioEvents;
    }

    [Serializable]
    public class AudioEvent
    {
        public string eventId;
        public string filename;
    }
}
