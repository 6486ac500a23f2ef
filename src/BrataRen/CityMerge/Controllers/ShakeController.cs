/*
 * Shakes every entity with a Shake component (the unopened crates) once per shakeWaitTime: a short
 * scale pulse of its view.
 */
using Entitas;
using UnityEngine;

namespace BrataRen.CityMerge.Controllers
{
    public class ShakeController : IExecuteSystem
    {
        private readonly WorldManager worldManager;

        public ShakeController(WorldManager worldManager)
        {
            this.worldManager = worldManager;
        }

        public void Execute()
        {
            // nextShakeTime gates each entity, and the next shake is booked shakeWaitTime later
            // (Time.time 12 with a wait of 5 gives 17). Entities without a view are skipped
            // without rebooking, so they are checked again every frame.
            foreach (var entity in worldManager.GetAllShakerEntities())
            {
                if (Time.time < entity.shake.nextShakeTime || !entity.hasView || entity.view.view == null)
                    continue;

                entity.shake.nextShakeTime = Time.time + entity.shake.shakeWaitTime;
                var view = entity.view.view;
                // The scale is captured before the tween so the second tween brings the view back
                // to it: up 10% over 0.1 s, then back over 0.1 s.
                var scale = view.transform.localScale;
                LeanTween.scale(view, scale * 1.1f, 0.1f).setEase(LeanTweenType.easeOutQuad)
                    .setOnComplete(() => LeanTween.scale(view, scale, 0.1f).setEase(LeanTweenType.easeInCubic));
            }
        }
    }
}
