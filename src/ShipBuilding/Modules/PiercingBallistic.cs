/*
 * Declares a Gun subtype that carries one extra tunable field, damageDropOff.
 */
namespace ShipBuilding.Modules
{
    public class PiercingBallistic : Gun
    {
        public float damageDropOff;
    }
}
