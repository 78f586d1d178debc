namespace ShipBuilding.Modules
{
    /// <summary>
    /// A gun whose shot is missileCount missiles of the gun's damage each.
    /// </summary>
    public class Missile : Gun
    {
        public int missileCount = 1;
        public float missileExplosionRadius;
        public float missileExplosionForce;
        public float missileLifetime;
        public float missileSpeed;
        public float missileAcceleration;
        public float missileFlightJitter;
    }
}
