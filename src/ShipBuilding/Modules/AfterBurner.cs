/*
 * A Module subtype whose afterburner fields hold data only, with no behaviour of their own.
 */
namespace ShipBuilding.Modules
{
    public class AfterBurner : Module
    {
        public float Duration;
        public float Cd;
        public float Deadcone;
        public float MovementBoost;
        public float TurnBoost;
    }
}
