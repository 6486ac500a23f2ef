/*
 * The tutorial data: the steps (Data/tutorial) and the cells its crates drop on (Data/tutorial_crates).
 */
using System.Collections.Generic;

namespace BrataRen.CityMerge.Tutorial
{
    public class TutorialDataRoot
    {
        public List<TutorialStepData> tutorialData;
    }

    public class TutorialStepData
    {
        public string id;
        public string trigger;
        public string waitFor;
        public int count;
        public float duration;
    }

    public class TutorialCrates
    {
        public List<CityIntVector2> positions;
    }
}
