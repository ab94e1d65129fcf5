// Stand-in for the Google Play Games plugin (PlayGamesPlatform, PlayGamesClientConfiguration, saved games): plain stand-in of the sign-in service with a local player.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		internal bool mAuthenticated;

		public bool authenticated { get { return mAuthenticated; } }
		/// <summary>
		/// The id and name are fixed here, while the plugin returns the signed-in player's own Play
		/// Games id and name.
		/// </summary>
		public string id { get { return mAuthenticated ? "g01" : "0"; } }
		public string userName { get { return mAuthenticated ? "Local Player" : ""; } }
	}

	public class PlayGamesPlatform
	{
		static PlayGamesPlatform msInstance;
		static PlayGamesClientConfiguration msConfiguration;

		public static bool DebugLogEnabled;

		// Test hook: the next sign-in fails.
		public static bool FailNextSignIn;

		PlayGamesLocalUser mLocalUser = new PlayGamesLocalUser();
		SavedGameClient mSavedGame = new SavedGameClient();

		public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
		public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();

		public static PlayGamesPlatform Instance {
			get {
				if (msInstance == null) {
					msInstance = new PlayGamesPlatform();
				}
				return msInstance;
			}
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration) {
			msConfiguration = configuration;
		}

		public static PlayGamesPlatform Activate() {
			return Instance;
		}

		public ILocalUser localUser {
			get { return mLocalUser; }
		}

		public SavedGameClient SavedGame {
			get { return mSavedGame; }
		}

		public void Authenticate(Action<bool> callback) {
			Authenticate(callback, false);
		}

		public void Authenticate(Action<bool> callback, bool silent) {
			bool ok = !FailNextSignIn;
			FailNextSignIn = false;
			// Sign-in succeeds at once with no dialog or network here, while the plugin runs the
			// Google sign-in flow, showing its UI unless silent.
			mLocalUser.mAuthenticated = mLocalUser.mAuthenticated || ok;
			Console.WriteLine(ok ? "[gpg] signed in as " + mLocalUser.userName + (silent ? " (silently)" : "") : "[gpg] sign-in failed");
			if (callback != null) {
				callback(ok);
			}
		}

		public bool IsAuthenticated() {
			return mLocalUser.mAuthenticated;
		}

		public void SignOut() {
			mLocalUser.mAuthenticated = false;
			Console.WriteLine("[gpg] signed out");
		}

		// Keeps the highest progress (0..100) of each achievement.
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			if (IsAuthenticated()) {
				double old;
				Achievements.TryGetValue(achievementID, out old);
				Achievements[achievementID] = Math.Max(old, progress);
				Console.WriteLine(string.Format("[gpg] achievement {0}: {1}%", achievementID, Achievements[achievementID]));
			}
			if (callback != null) {
				callback(IsAuthenticated());
			}
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback) {
			if (IsAuthenticated()) {
				double old;
				Achievements.TryGetValue(achievementID, out old);
				Achievements[achievementID] = old + steps;
				Console.WriteLine(string.Format("[gpg] achievement {0}: {1} steps", achievementID, Achievements[achievementID]));
			}
			if (callback != null) {
				callback(IsAuthenticated());
			}
		}

		// Keeps the best score of each leaderboard.
		public void ReportScore(long score, string board, Action<bool> callback) {
			if (IsAuthenticated()) {
				long old;
				if (!Scores.TryGetValue(board, out old) || score > old) {
					Scores[board] = score;
				}
				Console.WriteLine(string.Format("[gpg] score {0} on {1}", score, board));
			}
			if (callback != null) {
				callback(IsAuthenticated());
			}
		}

		public void ShowLeaderboardUI() {
			ShowLeaderboardUI(null);
		}

		public void ShowLeaderboardUI(string leaderboardId) {
			Console.WriteLine("[gpg] leaderboards of " + mLocalUser.userName + ":");
			foreach (var kv in Scores) {
				if (leaderboardId == null || kv.Key == leaderboardId) {
					Console.WriteLine(string.Format("[gpg]   {0}: {1}", kv.Key, kv.Value));
				}
			}
		}

		/// <summary>
		/// Only logs the kept progress, while the plugin opens the Play Games achievements screen.
		/// </summary>
		public void ShowAchievementsUI() {
			Console.WriteLine("[gpg] achievements of " + mLocalUser.userName + ":");
			foreach (var kv in Achievements) {
				Console.WriteLine(string.Format("[gpg]   {0}: {1}", kv.Key, kv.Value));
			}
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public bool IsEnablingSavedGames { get; private set; }

		public class Builder
		{
			bool mSavedGames;

			public Builder EnableSavedGames() {
				mSavedGames = true;
				return this;
			}

			public PlayGamesClientConfiguration Build() {
				return new PlayGamesClientConfiguration { IsEnablingSavedGames = mSavedGames };
			}
		}
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	// The signed-in player's saved games: one file each in Engine.DataFolder/savedgames/. Callbacks run at once.
	public class SavedGameClient
	{
		static string PathOf(string name) {
			string dir = Path.Combine(UnityEngine.Engine.DataFolder, "savedgames");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, name);
		}

		public void Write(string name, byte[] data, Action<bool> callback) {
			bool ok = PlayGamesPlatform.Instance.IsAuthenticated();
			if (ok) {
				// Writes a local file here, while Play Games keeps saved games on Google's
				// servers.
				File.WriteAllBytes(PathOf(name), data ?? new byte[0]);
			}
			Console.WriteLine(string.Format("[gpg] saved game {0} {1}", name, ok ? "written" : "not written: not signed in"));
			callback(ok);
		}

		// A saved game not written yet reads as no bytes (success).
		public void Read(string name, Action<bool, byte[]> callback) {
			if (!PlayGamesPlatform.Instance.IsAuthenticated()) {
				Console.WriteLine("[gpg] saved game " + name + " not read: not signed in");
				callback(false, null);
				return;
			}
			string path = PathOf(name);
			callback(true, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
		}
	}
}
