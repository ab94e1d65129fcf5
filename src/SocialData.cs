/*
 * Looks up achievement and leaderboard platform ids, by lowercased key, in arrays serialized in
 * the "SocialData" resource asset.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

public class SocialData : ScriptableObject
{
	private static SocialData msInstance;

	[SerializeField]
	private SocialId[] m_Achievements;
	[SerializeField]
	private SocialId[] m_Leaderboards;

	public static SocialData Instance
	{
		get
		{
			if (msInstance == null)
			{
				msInstance = (SocialData) Resources.Load("SocialData", typeof(SocialData));
			}
			
			Assert.IsNotNull(msInstance);
			return msInstance;
		}
	}
	
	public SocialId GetAchievement(string id)
	{
		// Returns null for a missing array, a null or empty id, or no match.
		if (m_Achievements == null  || string.IsNullOrEmpty(id))
		{
			return null;
		}
		
		// The query is lowercased but stored ids are compared as they are. So "Coupe" matches an
		// entry stored as "coupe", but not one stored as "Coupe".
		id = id.ToLower();
		for (int i = 0; i < m_Achievements.Length; ++i)
		{
			if (m_Achievements[i] != null && m_Achievements[i].id == id)
			{
				return m_Achievements[i];
			}
		}
		
		return null;
	}
	
	public SocialId GetLeaderboard(string id)
	{
		if (m_Leaderboards == null  || string.IsNullOrEmpty(id))
		{
			return null;
		}
		
		id = id.ToLower();
		for (int i = 0; i < m_Leaderboards.Length; ++i)
		{
			if (m_Leaderboards[i] != null && m_Leaderboards[i].id == id)
			{
				return m_Leaderboards[i];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// One entry per logical id, holding its Google Play Games id and gcId.
	/// </summary>
	[Serializable]
	public class SocialId
	{
		public string id;
		public string gpgId;
		public string gcId;
	}
}
