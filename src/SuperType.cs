using UnityEngine;

/// <summary>
/// String constants naming the super bubble kinds, including one for none.
/// </summary>
public class SuperType 
{
    public const string none = "None";
    public const string north = "North";
    public const string bomb = "Bomb";
    public const string vSplit = "V Split";
    public const string bounce = "Bounce";
}
