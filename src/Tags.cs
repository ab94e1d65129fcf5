/*
 * Keeps tag names in one place, so comparisons use these fields and do not retype the string
 * literals.
 */
using UnityEngine;

public class Tags
{
    public static readonly string Dynamite = "Dynamite";
    public static readonly string Coins = "Coins";
    public static readonly string Car = "Car";
    public static readonly string Player = "Player";
    public static readonly string Decor = "Decor";
    public static readonly string Collectable = "Collectable";
}
