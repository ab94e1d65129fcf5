// Stand-in for Unity's Social API interfaces (UnityEngine.SocialPlatforms) that the Play Games plugin's local user implements.
namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
	}
}
