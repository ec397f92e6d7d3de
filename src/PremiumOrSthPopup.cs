/*
 * Fills a popup with a title, a body text and two action buttons whose tint comes from a Positive,
 * Neutral or Negative state, plus a close button. Each call to ShowPopup clears the previous
 * button listeners before binding the new callbacks, so showing the popup again replaces the
 * earlier actions instead of stacking them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PremiumOrSthPopup : VoxlySpecialPopup
{
	[Header("Colors")]
	[SerializeField]
	private Color _positiveColor;
	[SerializeField]
	private Color _neutralColor;
	[SerializeField]
	private Color _negativeColor;

	[Header("Content")]
	[SerializeField]
	private Text title;
	[SerializeField]
	private Text content;

	[Header("Buttons")]
	[SerializeField]
	private Button _premiumButton;
	[SerializeField]
	private ImageShaderColor _premiumISC;
	[SerializeField]
	private Text _premiumText;

	[Space(7)]
	[SerializeField]
	private Button _otherButton;
	[SerializeField]
	private ImageShaderColor _otherISC;
	[SerializeField]
	private Text _otherText;

	[Space(7)]
	[SerializeField]
	private Button _closeButton;

	/// <summary>
	/// onPremiumClick and onOtherClick are invoked directly and must be set; closeAction may be
	/// null.
	/// </summary>
	[Serializable]
	public struct PremiumOrSthSettings
	{
		public ButtonState premiumState;
		public ButtonState otherState;

		public string title;
		public string content;

		public string premiumText;
		public string otherActionText;

		public Action onPremiumClick;
		public Action onOtherClick;
		public Action closeAction;

		public PremiumOrSthSettings(ButtonState premiumState, ButtonState otherState, string title, string content, string premiumText,
			string otherActionText, Action onPremiumClick, Action onOtherClick, Action closeAction)
		{
			this.premiumState = premiumState;
			this.otherState = otherState;
			this.title = title;
			this.content = content;
			this.premiumText = premiumText;
			this.otherActionText = otherActionText;
			this.onPremiumClick = onPremiumClick;
			this.onOtherClick = onOtherClick;
			this.closeAction = closeAction;
		}
	}

	public enum ButtonState
	{
		Positive,
		Neutral,
		Negative
	}

	public void ShowPopup(PremiumOrSthSettings settings)
	{
		title.text = settings.title;
		content.text = settings.content;

		_premiumButton.onClick.RemoveAllListeners();
		// The lambdas capture this copy of the settings struct, so later changes to the caller's
		// struct do not affect the buttons.
		_premiumButton.onClick.AddListener(() =>
		{
			settings.onPremiumClick();
		});
		_premiumISC.color = GetColor(settings.premiumState);
		_premiumText.text = settings.premiumText;

		_otherButton.onClick.RemoveAllListeners();
		_otherButton.onClick.AddListener(() =>
		{
			settings.onOtherClick();
		});
		_otherISC.color = GetColor(settings.otherState);
		_otherText.text = settings.otherActionText;

		_closeButton.onClick.RemoveAllListeners();
		_closeButton.onClick.AddListener(() =>
		{
			// The popup is hidden before closeAction runs, so the callback sees it as already
			// inactive.
			gameObject.SetActive(false);
			if (settings.closeAction != null) settings.closeAction();
		});
	}

	private Color GetColor(ButtonState type)
	{
		switch (type)
		{
			case ButtonState.Positive:
				return _positiveColor;
			case ButtonState.Neutral:
				return _neutralColor;
			case ButtonState.Negative:
				return _negativeColor;
			default:
				// Reached only for values cast to ButtonState outside the three named members.
				return Color.white;
		}
	}
}
