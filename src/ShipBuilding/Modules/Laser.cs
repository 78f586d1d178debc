/*
 * A Gun subtype that adds a duration; Ship fires it like any other gun.
 */
namespace ShipBuilding.Modules
{
    public class Laser : Gun
    {
        public float duration;
    }
}
