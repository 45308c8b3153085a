using UnityEngine;

public static class UITextureExtensions
{
    /// <summary>
    /// Pone en la UITexture la textura de Resources que hay en esa ruta (ninguna si no existe).
    /// </summary>
    public static void LoadTextureFromResources(this UITexture uiTexture, string resourcesPath)
    {
        uiTexture.mainTexture = Resources.Load(resourcesPath) as Texture;
    }
}
