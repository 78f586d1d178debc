/*
 * A singleton component that declares no members beyond its base.
 */
using Data;
using UnityEngine;

public class Cheats : BehaviourSingleton<Cheats>
{
}
