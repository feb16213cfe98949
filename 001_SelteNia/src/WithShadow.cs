/*
 * Gives a sprite a child "Shadow" renderer that copies its sprite, sorting layer, draw mode and
 * size, using a shadow material from GraphicsResources chosen by Height. Start sets this up unless
 * ManualInitialization is set, and only if the caster already has a sprite; otherwise Initialize
 * must be called. With IsShadowPreset no renderer is created or given the caster's sprite here.
 * LateUpdate copies animated sprites and scales the shadow alpha by AlphaMultiplier.
 */
using UnityEngine;

public class WithShadow : MonoBehaviour
{
	private SpriteRenderer sprRndCaster;
	private SpriteRenderer sprRndShadow;

	private Transform transCaster;
	private Transform transShadow;

	public float Height = 1f;
	/// <summary>
	/// True shares one material per height from GraphicsResources; false gives this renderer its
	/// own material instance.
	/// </summary>
	public bool Shared = true;
  public bool IsShadowPreset = false;
  bool hasTransShadow = false;
  
  Vector3 prevPosition;

	public bool ManualInitialization = false;

	private bool initialized = false;
	private bool hasSpriteRenderers = false;

	public int OverrideOrderInLayer = -1;

	public bool IsAnimated = false;

	public bool IsAlphaAnimated = false;

	/// <summary>
	/// Does nothing until the shadow object exists.
	/// </summary>
	public void SetHeightScale(float scale)
  {
    if (hasTransShadow)
	  transShadow.localScale = new Vector3(scale, scale, scale);
  }

  public void ResetScale()
  {
    if (hasTransShadow)
      transShadow.localScale = new Vector3(1, 1, 1);
  }

	public void SetHeight(float newHeight)
	{
		if (!sprRndShadow)
			return;

		// The shared path stores Height and swaps materials. The non-shared path sets _Height on
		// its own instance and leaves Height unchanged.
		if (Shared)
		{
			this.Height = newHeight;
			var sharedMat = GraphicsResources.ShadowMaterial(Height);
			if (!sharedMat) return;
			sprRndShadow.sharedMaterial = sharedMat;
		}
		else
			sprRndShadow.material.SetFloat("_Height", newHeight);
	}

	void Start()
	{
		if (ManualInitialization)
			return;

		SetSprites();
		// With no sprite yet, the shadow stays uninitialized until Initialize is called.
		if (sprRndCaster.sprite != null)
			Initialize();
	}

  void PrepareShadowObj()
  {
    // Creates the object once, so SetSprites and CreateShadowSR share a single shadow object.
    if (!hasTransShadow)
    {
      transShadow = new GameObject("Shadow").transform;
      hasTransShadow = true;
    }
  }

	void SetSprites()
	{
		// A set transCaster marks setup as done, so the call from Initialize after Start returns
		// at once.
		if (transCaster != null)
			return;

		transCaster = transform;

     PrepareShadowObj();

     transShadow.gameObject.layer = transCaster.gameObject.layer;

		transShadow.SetParent(transCaster);
		transShadow.localRotation = Quaternion.identity;
		transShadow.localScale = Vector3.one;

		sprRndCaster = GetComponent<SpriteRenderer>();

    if (!IsShadowPreset)
		  CreateShadowSR();

    if (IsAlphaAnimated)
      startAlpha = sprRndShadow.color.a;
	}

	public SpriteRenderer CreateShadowSR()
	{
        PrepareShadowObj();

        sprRndShadow = transShadow.gameObject.AddComponent<SpriteRenderer>();
		return sprRndShadow;
	}

	public void Initialize()
	{
		if (initialized)
			return;

		var mat = GraphicsResources.ShadowMaterial(Height);
		// Without a material the component removes itself and no shadow is set up further.
		if (!mat)
		{
			Destroy(this);
			return;
		}

		SetSprites();

		hasSpriteRenderers = sprRndCaster != null && sprRndShadow != null;
		initialized = true;

    if (!IsShadowPreset)
      sprRndShadow.sprite = sprRndCaster.sprite;
		sprRndShadow.sortingLayerID = sprRndCaster.sortingLayerID;

		// -1 means no override. The default draws one below the caster, so a caster at 5 gives a
		// shadow at 4.
		if (OverrideOrderInLayer != -1)
			sprRndShadow.sortingOrder = OverrideOrderInLayer;
		else
			sprRndShadow.sortingOrder = sprRndCaster.sortingOrder - 1;

		if (Shared)
			sprRndShadow.sharedMaterial = mat;
		else
			sprRndShadow.material = mat;

     sprRndShadow.color = GraphicsResources.Instance.ShadowColor;
     // Base alpha that AlphaMultiplier scales in LateUpdate.
     startAlpha = sprRndShadow.color.a;



     sprRndShadow.drawMode = sprRndCaster.drawMode;
     sprRndShadow.size = sprRndCaster.size;

     transShadow.position = transCaster.position;
	}


  void LateUpdate()
  {
    if (!initialized || !hasSpriteRenderers)
      return;

    if (IsAnimated)
      sprRndShadow.sprite = sprRndCaster.sprite;

    // Updates only when the multiplier changes. lastAlpha starts at 1, so a multiplier of 1 causes
    // no update.
    if (IsAlphaAnimated && !Mathf.Approximately(lastAlpha, AlphaMultiplier))
    {
      sprRndShadow.color = AdjustAlpha(sprRndShadow.color, AlphaMultiplier);
      lastAlpha = AlphaMultiplier;
    }
      
  }

  float lastAlpha = 1f;

  float startAlpha = 1f;


  /// <summary>
  /// Scales the start alpha, not the current one, so changes never compound: start 0.5 with a
  /// multiplier of 0.4 gives 0.2.
  /// </summary>
  Color AdjustAlpha(Color c, float alpha)
  {
    return new Color(c.r, c.g, c.b, startAlpha * alpha);
  }

  public float AlphaMultiplier = 1f;
}
