/*
 * Receives the start and the end of a drag of an entity from the DraggingController.
 */
using Entitas;

namespace BrataRen.CityMerge.Controls
{
    public interface IDragHandler
    {
        bool OnDragStart(Entity entity);
        bool OnDragEnd(Entity entity);
    }
}
