/*
 * A Module subtype that holds four public shield values and has no behaviour of its own.
 */
namespace ShipBuilding.Modules
{
    public class ShieldModule : Module
    {
        public float radius;
        public float absorbAmount;
        public float regen;
        public float regenSpeed;
    }
}
