using System.IO;
using QuameVio.ServerService;
using UnityEngine;

/// <summary>
/// Utility class used to retrieve a background texture for a given location at run-time, with just the location ID as parameter.
/// </summary>
public static class BackgroundTextureDatabase
{
    #region public methods

    /// <summary>
    /// Get the sprite used as background for a given location.
    /// </summary>
    /// <param name="locationId">The location to get the background of.</param>
    /// <returns>The sprite used as background for the given location.</returns>
    public static Sprite GetSpriteForLocation(string locationId)
    {
        // Unknown IDs fall back to the default location before any lookup.
        if (!LocationDatabase.instance.IsValidLocationId(locationId))
        {
            locationId = LocationDatabase.instance.defaultLocationId;
        }
        
        Texture2D tex = null;

        // Downloaded files come first, so a download overrides the bundled texture.
        if (TryGetFromDisk(locationId, out tex))
        {
            LogIt.Warn("Want to make this work asynchronously");
            LogIt.Log("Loaded background from disk.");
            return CreateSpriteWithTexture(tex);
        }
        
        if (TryGetFromResources(locationId, out tex))
        {
            return CreateSpriteWithTexture(tex);
        }

        LogIt.Warn("BackgroundTextureDatabase", "Unable to find bgTexture");
        // Retries with the default location; the result is null if that also fails.
        return GetDefaultBackgroundSprite();
    }

    private static Sprite GetDefaultBackgroundSprite()
    {
        var locationId = LocationDatabase.instance.defaultLocationId;

        Texture2D tex = null;
        if (TryGetFromDisk(locationId, out tex))
        {
            return CreateSpriteWithTexture(tex);
        }
        if (TryGetFromResources(locationId, out tex))
        {
            return CreateSpriteWithTexture(tex);
        }
        LogIt.Warn("BackgroundTextureDatabase", "Unable to find bgTexture");
        return null;
    }
    
    /// <summary>
    /// Makes a Sprite with parameters we desire
    /// </summary>
    /// <param name="bgTexture">The texture to put in a sprite</param>
    /// <returns>The new sprite</returns>
    private static Sprite CreateSpriteWithTexture(Texture2D bgTexture)
    {
        // Covers the whole texture with a centred pivot.
        var rect = new Rect(0, 0, bgTexture.width, bgTexture.height);
        var pivot = new Vector2(0.5f, 0.5f);
        var sprite = Sprite.Create(bgTexture, rect, pivot);

        sprite.name = bgTexture.name;
        
        bgTexture = null;
        return sprite;
    }
    
    /// <summary>
    /// Not implemented; only logs a warning.
    /// </summary>
    public static void RemoveAllTexturesFromMemory()
    {
        LogIt.Warn("Not implemented");
    }
    
    #endregion

    #region private methods

    /// <summary>
    /// Load the texture for a given location from the Resources folder.
    /// </summary>
    /// <param name="locationId">The location to get the texture of.</param>
    /// <param name="bgTexture">The resulting texture of loading from Resources.</param>
    /// <returns>True if the texture was found, otherwise false.</returns>
    private static bool TryGetFromResources(string locationId, out Texture2D bgTexture)
    {
        var path = LocationDatabase.instance.GetResourcesPath(locationId);
        bgTexture = Resources.Load<Texture2D>(path);

        return bgTexture != null;
    }
    
    /// <summary>
    /// Try to get the location bg texture from disk if it's in there.
    /// </summary>
    /// <param name="locationId">The location to pull from disk</param>
    /// <param name="tex">The texture found from disk.</param>
    /// <returns>True if it was able to load from disk, otherwise false.</returns>
    private static bool TryGetFromDisk(string locationId, out Texture2D tex)
    {
        var serverFilename = LocationDatabase.instance.GetServerFileName(locationId);
        var path = DownloadManager.GetLocalPath(serverFilename);
        if (!string.IsNullOrEmpty(path))
        {
            // A non-empty local path should mean the file was downloaded; a missing file is logged
            // as an error.
            if (!File.Exists(path))
            {
                LogIt.Error("LevelDatabase", "File should be ready but it does not exist");
                tex = null;
                return false;
            }
            byte[] fData = File.ReadAllBytes(path);
            // The 4x4 size is a placeholder; LoadImage resizes the texture to the image.
            tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            bool loaded = tex.LoadImage(fData);
            
            fData = null;
            // Compress and Apply run even when LoadImage fails; the texture is then destroyed and
            // false returned.
            tex.Compress(false);
            tex.Apply(false);
            
            if (loaded)
            {
                tex.name = "downloadedTexture";
                return true;
            }
            Object.Destroy(tex);
        }
        tex = null;
        return false;
    }

    private static QuameVio.ServerService.IDownloadManager DownloadManager => QuameVio.ServerService.DownloadManager.Instance;

    #endregion
}
