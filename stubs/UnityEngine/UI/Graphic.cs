// Stand-in for UnityEngine.UI.Graphic, Image and RawImage (the Unity engine is not available here):
// they keep what is set (colour, material, sprite, texture, fill); nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        Material materialValue;

        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;

        // Without a material of its own, a graphic uses the one shared default UI material.
        public virtual Material material
        {
            get => materialValue != null ? materialValue : defaultMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
            set => materialValue = value;
        }
    }

    public class Image : Graphic
    {
        float fill = 1f;

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }

        // The rect takes the sprite's size in pixels.
        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}
