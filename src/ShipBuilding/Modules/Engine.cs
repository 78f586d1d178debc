/*
 * A Module subtype whose enginePower Ship.GetSpeed adds up and divides by the ship's mass.
 */
namespace ShipBuilding.Modules
{
    public class Engine : Module
    {
        public float enginePower;
        public float turnSpeed;
    }
}
