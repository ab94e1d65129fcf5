using System;
using UnityEngine;
using UnityEngine.Assertions;
using UniRx;

public class SocialManager : MonoBehaviour {
	private static SocialManager msInstance = null;

	public static SocialManager Instance { get { Activate(); return msInstance; } }
	public static void Activate() {
		if (!Application.isPlaying) {
			return;
		}
		if (msInstance == null) {
			GameObject go = new GameObject("SocialManager");
			go.AddComponent<SocialManager>();
		}
		Assert.IsNotNull(msInstance);
	}

	private ISocialProvider mProvider;
	private BehaviorSubject<SocialLocalUser> mLocalUser = new BehaviorSubject<SocialLocalUser>(SocialLocalUser.Empty);

	public UniRx.IObservable<SocialLocalUser> localUser { get { return mLocalUser; } }

	void Awake() {
		if (msInstance != null) {
			Destroy(this.gameObject);
			return;
		}
		DontDestroyOnLoad(this);
		msInstance = this;

		#if UNITY_ANDROID
		mProvider = new SocialProviderGoogle();
		#else
		mProvider = null;
		#endif

		if (mProvider == null) {
			mProvider = new SocialProviderNull();
		}

		mProvider.Activate();
	}

	public void Authenticate(Action<bool> callback, bool silently = false) {
		if (mProvider.IsAuthenticated()) {
			if (callback != null) {
				callback(true);
			}
			return;
		}

		mProvider.Authenticate(
			delegate(SocialLocalUser localUser) {
				mLocalUser.OnNext(localUser);
				if (callback != null) {
					callback(true);
				}
			},
			delegate() {
				if (callback != null) {
					callback(false);
				}
			},
			silently
		);
	}
	public bool platformSupported { get { return mProvider.IsPlatformSupported(); } }
    public bool authenticated { get { return mProvider.IsAuthenticated(); } }

	public void Authenticate(bool silently = false) {
		Authenticate(null, silently);
	}

	public bool signOutSupported { get { return mProvider.IsSignOutSupported(); } }

	public void SignOut() {
		if (!mProvider.IsSignOutSupported() || !mProvider.IsAuthenticated()) {
			return;
		}

		mProvider.SignOut();
		mLocalUser.OnNext(SocialLocalUser.Empty);
	}

	public UniRx.IObservable<bool> UnlockAchievement(string achievementId) {
		SocialData DB = SocialData.Instance;
		if (DB == null) {
			return Observable.Empty<bool>();
		}
		SocialData.SocialId achievement = DB.GetAchievement(achievementId);
		if (achievement == null) {
			return Observable.Empty<bool>();
		}
		return mProvider.UnlockAchievement(achievement);
	}

	public UniRx.IObservable<bool> ReportScore(string leaderboardId, long score) {
		SocialData DB = SocialData.Instance;
		if (DB == null) {
			return Observable.Empty<bool>();
		}
		SocialData.SocialId leaderboard = DB.GetLeaderboard(leaderboardId);
		if (leaderboard == null) {
			return Observable.Empty<bool>();
		}
		return mProvider.ReportScore(leaderboard, score);
	}

	public void ShowLeaderboard(string leaderboardId) {
		SocialData DB = SocialData.Instance;
		if (DB == null) {
			return;
		}
		SocialData.SocialId id = DB.GetLeaderboard(leaderboardId);
		Authenticate(delegate(bool success) {
			mProvider.ShowLeaderboard(id);
		});
	}
}
