using UnityEngine.SocialPlatforms;

/// <summary>
/// The signed-in player as SocialManager publishes it; Empty while nobody is signed in.
/// </summary>
public class SocialLocalUser
{
	public static readonly SocialLocalUser Empty = new SocialLocalUser();

	public readonly string id;

	private SocialLocalUser()
	{
	}

	public SocialLocalUser(ILocalUser localUser)
	{
		id = localUser.id;
	}
}
