/*
 * Builds, on wake, a square grid of child objects around this one, each with a tiled copy of its
 * sprite renderer and copies of the listed components, so the sprite repeats around the object.
 */
using UnityEngine;

public class GenerateSubrenderers : MonoBehaviour {
    public Component[] InheritComponents;

    public const int GridSize = 5;
    private void Awake() {
        SpriteRenderer rend = GetComponent<SpriteRenderer>();
        // Both loops run from -5 to 5, giving 11 by 11 cells; skipping the centre cell, which
        // stays with the original object, leaves 120 children.
        for (int vx = -GridSize; vx <= GridSize; vx++) {
            for (int vy = -GridSize; vy <= GridSize; vy++) {
                if (vx == 0 && vy == 0) {
                    continue;
                }
                GameObject subgo = new GameObject($"Subrend_{vx}_{vy}");
                subgo.transform.SetParent(transform);
                // Each cell is offset by 256 local units, matching the 256 by 256 tiled size set
                // below, so neighbouring cells meet edge to edge.
                subgo.transform.localPosition = new Vector3(256 * vx, 256 * vy, 0f);
                subgo.transform.localScale = Vector3.one;
                subgo.layer = gameObject.layer;
                SpriteRenderer subrend = MiscUtils.CopyComponent<SpriteRenderer>(rend, subgo);
                subrend.sprite = rend.sprite;
                subrend.color = rend.color;
                subrend.drawMode = SpriteDrawMode.Tiled;
                subrend.tileMode = SpriteTileMode.Continuous;
                subrend.sortingLayerID = rend.sortingLayerID;
                subrend.sortingOrder = rend.sortingOrder;
                subrend.size = new Vector2(256f, 256f);
                // Every listed component is copied onto each child, and an empty array adds
                // nothing.
                for (int i = 0; i < InheritComponents.Length; i++) {
                    MiscUtils.CopyComponent<Component>(InheritComponents[i], subgo);
                }
            }
        }
    }
}
