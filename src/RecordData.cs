/*
 * A flat battle record: kill and loss counts, both ships, the result, and each side's DPS, speed,
 * HP and mass.
 */
using Newtonsoft.Json;
public class RecordData
{
    public int modulesKilled = 0, modulesLost = 0, tp = 1;
    public string playerShip, enemyShip;
    public bool result;
    public float playerDPS, enemyDPS, playerSpeed, enemySpeed;

    public long playerHP, enemyHP,playerMass, enemyMass;

    public float slotsDestroyed, dr;
}
