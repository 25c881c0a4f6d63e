using UnityEngine;

// Turns a downloaded picture into a UI sprite (null stays null).
public static class TextureToSprite
{
    public static Sprite ToSprite(this Texture2D texture)
    {
        if (texture == null)
            return null;
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }
}
