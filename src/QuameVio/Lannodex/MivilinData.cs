using System;
using QuameVio;

namespace QuameVio.Lannodex
{
    [Serializable]
	public class MivilinData
	{
		/// <summary>
		/// This is the key for every MivilinDatabase lookup across all three lists.
		/// </summary>
		public string mivilinId = string.Empty;

		public NpcType npcType;

	    public string prettyName = string.Empty;

	    public int requiredLevelNumberCompleted;

        /// <summary>
        /// This a way to consistently give control to the NPC controller
        /// without stepping on some of the other collection npc controller logic.
        /// <see cref="LannodexHelper.locationToNpcIdsMap"/> 
        /// </summary>
	    public bool ignoreRequiredLevel;

	    public UnlockType mivilinUnlockType;

	    public string bubbleIconName = string.Empty;

		public bool npcAnimationDrawer;
		public global::CollectionNpcAnimationData npcAnimationData = default(global::CollectionNpcAnimationData);

		public string npcUnlockLocation = string.Empty;

		public int price;

        /// <summary>
        /// Defaults to 1, so an entry allows a single copy unless this is raised.
        /// </summary>
        public int maxCount = 1;
         
        public bool drawer;
	}
}
