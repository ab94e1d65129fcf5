/*
 * Implements ISocialProvider over Google Play Games. Activate configures the platform once with
 * saved games enabled. Authenticate turns the platform's bool callback into success and error
 * actions. Achievement and score calls return observables that emit one bool when the platform
 * answers. Achievement unlocks are remembered in PlayerPrefs per local user id.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UniRx;

public class SocialProviderGoogle : ISocialProvider
{
	/// <summary>
	/// Prefix for the PlayerPrefs key that records which local user id last unlocked an
	/// achievement.
	/// </summary>
	public static readonly string ksPlayerPrefsPrefix = "gpg.";

	#region ISocialProvider implementation

	private bool mActive = false;

	public bool IsPlatformSupported()
	{
		return true;
	}

	public void Activate()
	{
		// Repeat calls return early, so the platform is initialised only once.
		if (mActive) {
			return;
		}

		var config = new PlayGamesClientConfiguration.Builder()
			.EnableSavedGames()
			.Build();
		
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate();

		mActive = true;
	}

	public void Authenticate(Action<SocialLocalUser> success, Action error, bool silently)
	{
		PlayGamesPlatform.Instance.Authenticate((bool ok) =>
		{
			if (ok)
			{
				success(new SocialLocalUser(PlayGamesPlatform.Instance.localUser));
			}
			else
			{
				error();
			}
		}, silently);
	}

	public bool IsAuthenticated()
	{
		return PlayGamesPlatform.Instance.IsAuthenticated();
	}

	public bool IsSignOutSupported()
	{
		return true;
	}

	public void SignOut()
	{
		PlayGamesPlatform.Instance.SignOut();
	}
	
	public UniRx.IObservable<bool> UnlockAchievement(SocialData.SocialId id)
	{
		// Without a Google id the observable completes with no value, unlike the false emitted
		// when the player is not signed in.
		if (id == null || string.IsNullOrEmpty(id.gpgId))
		{
			return Observable.Empty<bool>();
		}
		
		if (!IsAuthenticated())
		{
			return Observable.Return(false);
		}

		//	Local user seems to be changing from ANONYMOUS to actual username.
		//	This will force an achievement resend whenever this username change happens.
		string prefsKey = ksPlayerPrefsPrefix + id.gpgId;
		// If the key "gpg." + gpgId already holds the current user id, true is returned without
		// reporting again.
		if (PlayerPrefs.GetString(prefsKey) == PlayGamesPlatform.Instance.localUser.id)
		{
			return Observable.Return(true);
		}

		// AsyncSubject emits the single result when it completes and replays it to late
		// subscribers.
		var pResult = new AsyncSubject<bool>();
		PlayGamesPlatform.Instance.ReportProgress(id.gpgId, 100.0, (bool success) =>
		{
			if (success)
			{
				PlayerPrefs.SetString(prefsKey, PlayGamesPlatform.Instance.localUser.id);
			}

			pResult.OnNext(success);
			pResult.OnCompleted();
		});

		return pResult;
	}

	public UniRx.IObservable<bool> ReportScore(SocialData.SocialId id, long score)
	{
		if (id == null || string.IsNullOrEmpty(id.gpgId))
		{
			return Observable.Empty<bool>();
		}
		
		if (!IsAuthenticated())
		{
			return Observable.Return(false);
		}
		
		var pResult = new AsyncSubject<bool>();
		PlayGamesPlatform.Instance.ReportScore(score, id.gpgId, (bool success) => 
		                                       {
			pResult.OnNext(success);
			pResult.OnCompleted();
		});

		return pResult;
	}

	public void ShowLeaderboard(SocialData.SocialId id)
	{
		// Without a Google id, the general leaderboard list is shown.
		if (id == null || string.IsNullOrEmpty(id.gpgId))
		{
			PlayGamesPlatform.Instance.ShowLeaderboardUI();
		}
		else
		{
			PlayGamesPlatform.Instance.ShowLeaderboardUI(id.gpgId);
		}
	}

	#endregion
}
