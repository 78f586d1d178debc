using System;

/// <summary>
/// What a blueprint cell accepts; a cell may take several kinds.
/// </summary>
[Flags]
public enum ModuleTypes
{
    Empty = 0,
    Internal = 1,
    External = 2,
    Engine = 4
}

[Flags]
public enum ModuleCategories
{
    Armor = 1,
    Ballistic = 2,
    Defense = 4,
    Energy = 8,
    Engine = 16,
    Missile = 32,
    Power = 64,
    Shield = 128,
    Support = 256,
    System = 512,
    Utility = 1024,
    Weapons = 2048,
    Weapon = Ballistic | Energy | Missile | Weapons
}

/// <summary>
/// A general stat shown as five dots; Off hides the stat.
/// </summary>
public enum ModuleGeneralStats
{
    Off,
    Low,
    Medium,
    High,
    VeryHigh
}

public enum ModuleStats
{
    Useless,
    Weak,
    Average,
    Good,
    Excellent,
    Perfect
}
