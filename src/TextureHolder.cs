using UnityEngine;

// Holds the gear textures, indexed like GearManager's gear: skins, uniforms (with their pants and socks), boots and balls.
public class TextureHolder : MonoBehaviour
{
    public Texture[] skins;
    public Texture[] uniforms;
    public Texture[] pants;
    public Texture[] socks;
    public Texture[] boots;
    public Texture[] balls;
    public int maxSize;
}
