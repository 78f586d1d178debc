/*
 * An EventManager message that carries the destroyed Module to its subscribers.
 */
using ShipBuilding.Modules;

namespace UI
{
    public class ModuleDestroyedEvent : EventManager.IEvent
    {
        public Module module;
    }
}
