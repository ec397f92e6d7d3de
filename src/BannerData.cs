/*
 * Serializable, inspector-editable description of one banner, read by Banner.InitializeBanner.
 * Postion and Scale are offsets added to the prefab's transform, so their zero defaults mean no
 * change, and OnClick runs from the banner's button.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class BannerData
{
	public bool Enabled = true;
	public string ID;
	public Sprite RightSprite;
	public Color BackgroundColor;
	public bool HasGradient;
	public Gradient Gradient;
    [Multiline]
    public string Text;
	public string ButtonLabel;
	public Color ButtonColor;
	public Vector3 Postion = Vector3.zero;
	public Vector3 Scale = Vector3.zero;
	public float ZRotation;
	public BannerType BannerType;
	public bool HasButton;
	public bool HasHearts = false;
	public bool AddPremiumIcon;
    
	public float BannerTime = 5;


	[Space]
	public UnityEvent OnClick;
}
