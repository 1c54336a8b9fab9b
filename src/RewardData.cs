/*
 * Defines the serializable reward entry and its boosters. RewardData carries the values the draw
 * filters read: pool, required level, weight, and the guaranteed and oneshot flags. It also holds
 * a list of BoosterTouple items, each granting one booster type in a given quantity. Both classes
 * implement IComparer by comparing the two arguments and ignoring the instance the method is
 * called on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RewardData : IComparer<RewardData>
{
    public bool                 parentDrawer;
    public bool                 drawer;
    public string               id;
    public int                  pool;
    public int                  requiredLevel;
    public int                  weight;
    public bool                 guaranteed = false;
    public bool                 oneshot    = false;
    public string               icon;
    public bool                 ignoreABTesting = true;
    public List<BoosterTouple>  boosters   = new List<BoosterTouple>();

    public RewardData () { }
    /// <summary>
    /// Copies every field, but the booster list is rebuilt as a new list that holds the same
    /// BoosterTouple objects. Removing entries from the copy therefore leaves the source untouched,
    /// while changes to a shared element show in both.
    /// </summary>
    public RewardData (RewardData other)
    {
        parentDrawer    = other.parentDrawer;
        drawer          = other.drawer;
        id              = other.id           ;
        pool            = other.pool         ;
        requiredLevel   = other.requiredLevel;
        weight          = other.weight       ;
        guaranteed      = other.guaranteed   ;
        oneshot         = other.oneshot      ;
        icon            = other.icon         ;
        ignoreABTesting = other.ignoreABTesting;
        boosters        = new List<BoosterTouple> (other.boosters);
    }

    public int Compare(RewardData a, RewardData b)
    {
        // Ordinal comparison orders ids by character code, so "B" sorts before "a"; if either
        // argument is null, the pair counts as equal.
        if (a != null && b != null)
            return string.Compare(a.id, b.id, StringComparison.Ordinal);
        return 0;
    }

    public override string ToString()
    {
        return "[RewardData (id " + this.id + ")]";
    }
}

[System.Serializable]
public class BoosterTouple : IComparer<BoosterTouple>
{
    public BoosterType booster;
    public int quantity;
    public string NPCID;
    public string iconOverride;

    public BoosterTouple () {}

    public BoosterTouple (BoosterType _booster, int _quantity, string _npcId,
        string _iconOverride)
    {
        booster = _booster;
        quantity = _quantity;
        NPCID = _npcId;
        iconOverride = _iconOverride;
    }

    public int Compare(BoosterTouple a, BoosterTouple b)
    {
        // Compares the enum's underlying values, so boosters are ordered by their numeric
        // BoosterType value.
        if (a != null && b != null)
            return a.booster.CompareTo(b.booster);
        return 0;
    }
}
