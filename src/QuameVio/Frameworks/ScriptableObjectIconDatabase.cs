/*
 * An asset whose subclasses look up a sprite by id.
 */
using UnityEngine;

namespace QuameVio.Frameworks
{
	/// <summary>Icons by id.</summary>
	public abstract class ScriptableObjectIconDatabase : ScriptableObject
	{
		public abstract Sprite GetIcon(string iconId);
	}
}
