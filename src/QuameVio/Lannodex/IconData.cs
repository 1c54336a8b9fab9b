using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>An icon and its id.</summary>
	[Serializable]
	public struct IconData
	{
		public string id;
		public Sprite icon;
	}
}
