/*
 * Plays a panel's show and hide animations. Close starts "PanelHide" and stores a callback that
 * the Disable animation event runs once.
 */
using UnityEngine;
using System;

public class GamePanel : MonoBehaviour
{
	private Action mCloseAction;

	public Animator bottomPanelAnimator;
	public bool delayBottomPanelFadeIn;

	private void Start()
	{
		if (!delayBottomPanelFadeIn)
		{
			FadeInBottomPanel();
		}
	}
	
	public void FadeInBottomPanel()
	{
		bottomPanelAnimator.enabled = true;
	}
	
	#region Animation events
	private void OnShownAnimationCompleted()
	{
		
	}

	private void Disable()
	{
		if (mCloseAction != null)
		{
			mCloseAction();
			// Cleared after it runs, so a repeated Disable event does not invoke the callback
			// again.
			mCloseAction = null;
		}
	}
	#endregion
	
	public void Close(Action closeAction)
	{
		var animator = GetComponent<Animator>();
		animator.Play("PanelHide");
		mCloseAction = closeAction;
	}
}
