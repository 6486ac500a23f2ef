/*
 * Audio event ids named through constants (the others are written as literals at their callers);
 * each is an eventId of the audio event map.
 */
namespace BrataRen.CityMerge.Audio
{
    public static class AudioEvents
    {
        public const string BUTTON_CLICKED = "buttonClicked";
    }
}
