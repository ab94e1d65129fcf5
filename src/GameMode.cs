/// <summary>
/// Lists the race modes; Default is the enum's zero value, so it is what an unset GameMode holds.
/// </summary>
public enum GameMode {
	Default,
	Classic,
	Crash,
	MostDamage,
}
