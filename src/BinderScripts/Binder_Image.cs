/*
 * Shows a bound image path in an Image, as a sprite, or in a RawImage, as a texture. It can resize
 * the target to the texture and, for a RawImage, tile the texture horizontally by a count read
 * from the view model. The bound value is tried first as a file path, then relative to the project
 * path. The marker returned by SetTexture2D instead selects a texture kept in a static field
 * shared by all instances.
 */
using UnityEngine;
using UnityEngine.UI;

public class Binder_Image : Binder_Base
{
	const string SPECIALIMAGE = "SPECIALIMAGE";
	static Texture2D SpecialImageTexture;

	/// <summary>
	/// Binding the returned string makes GetSprite and GetTexture return this texture.
	/// </summary>
	public static string SetTexture2D(Texture2D texture)
    {
		SpecialImageTexture = texture;
		return SPECIALIMAGE;
    }

	public string Repeats;
	public string Radix;
	public Image Image;
	public RawImage RawImage;
	public RectTransform SizeRectTransform;
	public bool OverrideSize;

	public double GetRadixValue
    {
		get
        {
			// Reads the view-model field named by Radix; 10 is used when Radix is blank or its
			// value fails to parse.
			if(!string.IsNullOrWhiteSpace(Radix) && Functions.ParseToDouble(ViewModel.GetValue(Radix), out double value ))
            {
				return value;
			}
			return 10.0;
        }
    }

	public float OverrideSizeYOnly;

	public override void OnEnable()
	{
		if (SizeRectTransform == null)
		{
			if (Image)
				SizeRectTransform = Image.rectTransform;
			else if (RawImage)
				SizeRectTransform = RawImage.rectTransform;
		}
		base.OnEnable();
	}

	public Sprite GetSprite()
    {
		var value = BoundValue;
		if (value == SPECIALIMAGE)
			return Sprite.Create(SpecialImageTexture, new Rect(0, 0, SpecialImageTexture.width, SpecialImageTexture.height), Vector2.zero);
		if (System.IO.File.Exists(value))
			return Functions.GetSprite(value);
		else
			return Functions.GetSprite(SaveData.ProjectPath + "\\" + value);
	}

	public Texture GetTexture()
    {
		var value = BoundValue;
		if(value == SPECIALIMAGE)
			return SpecialImageTexture;
		if (System.IO.File.Exists(value))
			return Functions.GetTexture(value);
		else
			return Functions.GetTexture(SaveData.ProjectPath + "\\" + value);
	}

	public override void RefreshUI()
	{
		if (Image != null)
		{
			Image.sprite = GetSprite();
			Image.enabled = Image.sprite;
			if (Image.sprite)
			{
				if (OverrideSize)
					SizeRectTransform.sizeDelta = new Vector2(Image.sprite.texture.width, Image.sprite.texture.height);
				else if (OverrideSizeYOnly != 0)
				{
					// Height becomes texture height times OverrideSizeYOnly, e.g. 64 px at 0.5
					// gives 32. Any AspectRatioFitter gets the texture's width/height ratio.
					SizeRectTransform.sizeDelta = new Vector2(SizeRectTransform.sizeDelta.x, Image.sprite.texture.height * OverrideSizeYOnly);
					var aspectRatioFitter = SizeRectTransform.GetComponent<AspectRatioFitter>();
					if (aspectRatioFitter)
						aspectRatioFitter.aspectRatio = (float)Image.sprite.texture.width / Image.sprite.texture.height;
				}
			}
		}
		else if (RawImage != null)
		{
			RawImage.texture = GetTexture();
			RawImage.enabled = RawImage.texture;
			if (RawImage.texture)
			{
				RawImage.uvRect = new Rect(0, 0, 1, 1);
				if (OverrideSize)
					RawImage.rectTransform.sizeDelta = new Vector2(RawImage.texture.width, RawImage.texture.height);
				if (!string.IsNullOrWhiteSpace(Repeats) && int.TryParse(ViewModel.GetValue(Repeats), out int repeats))
                {
					// A positive count tiles whole copies: 3 on a 16-px texture gives a 48-px rect
					// and a UV width of 3.
					if (repeats > 0)
					{
						RawImage.rectTransform.sizeDelta = new Vector2(RawImage.texture.width * repeats, RawImage.texture.height);
						RawImage.texture.wrapModeU = TextureWrapMode.Repeat;
						RawImage.uvRect = new Rect(0, 0, repeats, 1);
					}
					else if (repeats < 0)
                    {
						// A negative count shows that many radix-sized slices: radix 10 and -4 on
						// a 100-px texture give a 40-px rect and a UV width of 0.4.
						repeats = -repeats;

						var radix = GetRadixValue;
						if (radix < 0)
						{
							radix = -radix;
							RawImage.rectTransform.sizeDelta = new Vector2(RawImage.texture.width / (float)radix * repeats, RawImage.texture.height / 7);
							RawImage.texture.wrapModeU = TextureWrapMode.Repeat;
							RawImage.uvRect = new Rect(1 / 32.0f, 1 - 2 / 7f, 1 / (float)radix * repeats, 1 / 7.0f);
						}
						else
						{
							RawImage.rectTransform.sizeDelta = new Vector2(RawImage.texture.width / (float)radix * repeats, RawImage.texture.height);
							RawImage.texture.wrapModeU = TextureWrapMode.Repeat;
							RawImage.uvRect = new Rect(0, 0, 1 / (float)radix * repeats, 1);
						}

					}
				}
			}
		}
	}
}
