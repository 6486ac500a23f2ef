/*
 * The events of the AchievementManager: an achievement claimed with its reward, and whether any
 * achievement of the active world waits to be claimed.
 */
using Game.Scripts.Data.GAchievement;

namespace Game.Scripts.Controllers.GAchievement
{
    public delegate void AchievementClaimEvent(Achievement achievement, double reward);
    public delegate void CanClaimAchievement(bool canClaim);
}
