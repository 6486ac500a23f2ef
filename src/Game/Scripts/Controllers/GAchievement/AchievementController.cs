/*
 * Tracks one achievement's progress: Process adds amounts while Active, clamps at the target and
 * then calls NextState.
 */
using System.Linq;
using Game.Scripts.Data.GAchievement;

namespace Game.Scripts.Controllers.GAchievement
{
    public class AchievementController
    {
        public AchievementController(Data.GAchievement.Achievement achievement, double value = 0, AchievementState state = AchievementState.Active)
        {
            Achievement = achievement;
            Value = value;
            State = state;
        }

        public Data.GAchievement.Achievement Achievement { get; private set; }

        public AchievementState State { get; private set; }

        public double Value { get; private set; }

        public virtual bool Process(double value)
        {
            if (State == AchievementState.Active)
            {
                // PROCESS
                Value += value;

                // PROCESS
                if (Value >= Achievement.Target)
                {
                    // With target 10 and value 8, Process(5) gives 13, which is clamped to 10.
                    Value = Achievement.Target;
                    NextState();
                }
                return true;
            }
            return false;
        }

        public bool NextState()
        {
            // Done and hidden achievements (prerequisites containing -1) never advance, so a
            // hidden one stays Active at its target and keeps accepting Process calls.
            if (State != AchievementState.Done && !IsHidden())
            {
                State += 1;
                return true;
            }
            return false;
        }

        public bool IsHidden()
        {
            return Achievement.Prerequisites.Contains(-1);
        }
    }
}
