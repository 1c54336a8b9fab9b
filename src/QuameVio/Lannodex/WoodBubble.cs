/*
 * Bubble that only attaches its inspector-set art prefab on spawn, before the base spawn logic
 * runs.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class WoodBubble : BaseBubble
    {
        [SerializeField]
        private GameObject artPrefab;

        public override void OnSpawn()
        {
            SetArt(artPrefab, artPlacement);
            base.OnSpawn();
        }
    }
}
