public static class ConstantsSocial
{
	public static class Leaderboards
	{
		// SocialData lower-cases it to find the "bestcrash" leaderboard.
		public const string BestCrash = "BestCrash";
	}
}
