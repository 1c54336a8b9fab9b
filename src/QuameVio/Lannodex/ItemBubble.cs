using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>A bubble holding an item the level asks the player to collect; it has no colour.</summary>
	public class ItemBubble : BaseBubble
	{
		private const string ITEM_KEY = "item";

		[SerializeField]
		private GameObject m_artPrefab;

		/// <summary>The id of the item held.</summary>
		public string item { get; set; }

		public static string GetItemId(Dictionary<string, object> bubbleData)
		{
			object id;
			return bubbleData.TryGetValue(ITEM_KEY, out id) ? id as string : null;
		}

		public override void OnSpawn()
		{
			SetArt(m_artPrefab, artPlacement);
			item = null;
			base.OnSpawn();
		}

		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			Dictionary<string, string> map = base.KeyAndPropertyNameMapping();
			map.Add(ITEM_KEY, PropertyHelper<ItemBubble>.GetProperty(x => x.item).Name);
			return map;
		}
	}
}
