/*
 * Stands in as an ISocialProvider where social features are unavailable. It reports no support and
 * no sign-in, and every operation does nothing.
 */
using UnityEngine;
using UniRx;
using System;

public class SocialProviderNull : ISocialProvider
{
	#region ISocialProvider implementation

	public bool IsPlatformSupported()
	{
		return false;
	}

	public void Activate()
	{
		
	}

	public void Authenticate(Action<SocialLocalUser> success, Action error, bool silently)
	{
		// Fails synchronously, so the caller's error handler runs before Authenticate returns.
		error();
	}

	public bool IsAuthenticated()
	{
		return false;
	}

	public bool IsSignOutSupported()
	{
		return false;
	}

	public void SignOut()
	{

	}
	
	/// <summary>
	/// Completes with no value, so subscribers never receive either true or false.
	/// </summary>
	public UniRx.IObservable<bool> UnlockAchievement(SocialData.SocialId id)
	{
		return Observable.Empty<bool>();
	}

	public UniRx.IObservable<bool> ReportScore(SocialData.SocialId id, long score)
	{
		return Observable.Empty<bool>();
	}

	public void ShowLeaderboard(SocialData.SocialId id)
	{
		
	}

	#endregion
}
