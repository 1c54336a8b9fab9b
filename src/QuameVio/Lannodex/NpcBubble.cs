using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A part of a character to rescue, who is held in several bubbles; the centre one stands for the
	/// character, so the character is collected once.
	/// </summary>
	public class NpcBubble : BaseBubble
	{
		private const string NPC_ID_KEY = "npcId";

		[SerializeField]
		private GameObject m_artPrefab;

		public string npcId { get; set; }
		public bool isCenter { get; set; }

		public static string GetNpcId(Dictionary<string, object> bubbleData)
		{
			object id;
			return bubbleData.TryGetValue(NPC_ID_KEY, out id) ? id as string : null;
		}

		public override void OnSpawn()
		{
			SetArt(m_artPrefab, artPlacement);
			npcId = null;
			isCenter = false;
			base.OnSpawn();
		}

		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			Dictionary<string, string> map = base.KeyAndPropertyNameMapping();
			map.Add(NPC_ID_KEY, PropertyHelper<NpcBubble>.GetProperty(x => x.npcId).Name);
			map.Add("isCenter", PropertyHelper<NpcBubble>.GetProperty(x => x.isCenter).Name);
			return map;
		}
	}
}
