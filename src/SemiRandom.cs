/// <summary>
/// Seeds are drawn from 0 up to, not including, MaxSeed.
/// </summary>
public static class SemiRandom {
	public const int MaxSeed = int.MaxValue;
}
