using System;

/// <summary>
/// One social platform (sign-in, achievements, leaderboards) behind SocialManager.
/// </summary>
public interface ISocialProvider
{
	bool IsPlatformSupported();
	void Activate();
	void Authenticate(Action<SocialLocalUser> success, Action error, bool silently);
	bool IsAuthenticated();
	bool IsSignOutSupported();
	void SignOut();
	UniRx.IObservable<bool> UnlockAchievement(SocialData.SocialId id);
	UniRx.IObservable<bool> ReportScore(SocialData.SocialId id, long score);
	void ShowLeaderboard(SocialData.SocialId id);
}
