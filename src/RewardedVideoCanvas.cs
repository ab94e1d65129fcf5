using UnityEngine;
using System;

/// <summary>
/// The offer to watch a rewarded video. Its accept and decline buttons answer the callback
/// once; the one who set it hides the canvas when done.
/// </summary>
public class RewardedVideoCanvas : MonoBehaviour
{
	public static RewardedVideoCanvas Instance;

	// The offer's UI (text and the two buttons), shown only while the offer is up.
	public GameObject panel;

	public Action<bool> callback;

	public bool visible
	{
		get;
		private set;
	}

	void Awake()
	{
		Instance = this;
		panel.SetActive(false);
	}

	public void Show()
	{
		visible = true;
		panel.SetActive(true);
	}

	public void Hide()
	{
		visible = false;
		panel.SetActive(false);
	}

	public void AcceptBtnClick()
	{
		Answer(true);
	}

	public void DeclineBtnClick()
	{
		Answer(false);
	}

	private void Answer(bool accepted)
	{
		// Cleared first, so a second press while the ad runs does nothing.
		Action<bool> answer = callback;
		callback = null;
		if (answer != null) {
			answer(accepted);
		}
	}
}
