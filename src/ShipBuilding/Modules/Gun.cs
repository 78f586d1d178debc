namespace ShipBuilding.Modules
{
    /// <summary>
    /// A weapon: attackSpeed is the time between shots, range how far it reaches.
    /// </summary>
    public class Gun : Module
    {
        public enum FireMode
        {
            Single,
            Burst
        }

        public float damage;
        public float attackSpeed = 1f;
        public float burstDelay;
        public int burstFireCount = 1;
        public float fireCone;
        public float shootSpread;
        public float range;
        public float impactForce;
        public float impactPush;
        public float recoilForce;
        public float recoilPush;
        public FireMode fireMode;
    }
}
