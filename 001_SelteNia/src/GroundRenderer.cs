using UnityEngine;

// Script to render a different ground texture
// on specific objects.
// Used for floating platforms.
public class GroundRenderer : MonoBehaviour
{
    private SpriteRenderer[] renderers;

    // Gets the renderers.
    private void Start()
    {
        // Cached once, so children added after Start are never touched by SetSprite or
        // SetMaterial, and calling either before Start fails on a null array.
        renderers = GetComponentsInChildren<SpriteRenderer>();
    }

    // Sets the sprite and sprite size on all
    // children with a sprite renderer.
    public void SetSprite(Sprite sprite)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].sprite = sprite;
            // Size only takes effect in tiled or sliced draw mode; every child gets the same fixed
            // 256x256 regardless of sprite.
            renderers[i].size = new Vector2(256, 256);
        }
    }

    // Sets a material on all
    // children with a sprite renderer.
    public void SetMaterial(Material mat)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            // Assigns the shared material, so no per-renderer material instance is created.
            renderers[i].sharedMaterial = mat;
        }
    }
}
