using System;

/// <summary>
/// Where a collectable's art comes from: a prefab under Resources (the animated character and the
/// card graphic), or the atlas and textures downloaded from the CDN.
/// </summary>
[Serializable]
public struct CollectionNpcAnimationData
{
	public bool UsePrefab;
	public string animResourcePath;
	public string graphicResourcePath;
	public string graphicIdleAnim;
	public int animatorNpcType;
	public string AtlasFilename;
	public string[] TextureFilenames;
}
