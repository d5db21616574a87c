/*
 * Exposes leaderboard, achievement and friends-score calls to the rest of the game. On this
 * platform, both availability checks return false and each action only logs a warning.
 * haveFriendsScores is never set to true here, so GetFriendsScores returns null. OnEnable and
 * OnDisable log when the component is switched on or off.
 */
using UnityEngine;
using System.Collections.Generic;

public class CLgameCenterManager : MonoBehaviour
{
#region Leaderboards
	[Header("Leaderboards")]
	public string leaderboardPrefix;
	public string bestDistanceLeaderboardID;
#endregion

	
#region Achievements
	[Header("Achievements")]
	public string achievementPrefix;
#endregion

    private void OnEnable()
    {
        Debug.Log( "CLgameCenterManager::OnEnable" );
    }
    private void OnDisable()
    {
        Debug.Log( "CLgameCenterManager::OnDisable" );
    }

#region Leaderboards
	bool haveLeaderboardMetadata = false;
	/// <summary>
	/// Returns false unconditionally on this platform.
	/// </summary>
	public bool AreLeaderboardsAvailable()
	{
		return false;
    }
    void loadLeaderboards()
    {
        Debug.LogWarning("Not implemented on this platform");
    }
    public void PostScore( int score )
    {
        Debug.LogWarning("Not implemented on this platform");
    }

    public void ShowLeaderboard()
    {
        Debug.LogWarning("Not implemented on this platform");
    }
#endregion

#region Achievements
	bool haveAchievementMetadata = false;
	/// <summary>
	/// Returns false unconditionally on this platform.
	/// </summary>
	public bool AreAchievementsAvailable()
	{
		return false;
    }
    void loadAchievements()
    {
        Debug.LogWarning("Not implemented on this platform");
    }

    public void ShowAchievements()
    {
        Debug.LogWarning("Not implemented on this platform");
    }

	public void ReportAchievementProgress( AchievementTypes.e_achievement achievement, int currentValue )
	{
		// Needs an AchievementTypes component on the same GameObject, because this lookup runs
		// before the warning is logged.
		AchievementTypes.AchievementDef def = GetComponent<AchievementTypes>().GetAchievementDef(achievement);

        Debug.LogWarning("Not implemented on this platform");
    }
#endregion

#region Social
    bool haveFriends = false;
    void loadFriends()
    {
        Debug.Log( "CLgameCenterManager::loadFriends" );
        Debug.LogWarning("Not implemented on this platform");
    }

    List<FriendsScore> friendsScores = null;
    /// <summary>
    /// Pairs a friend's display name with their score.
    /// </summary>
    public class FriendsScore
    {
        public string name;
        public int score;
        public FriendsScore( string _name, int _score )
        {
            name = _name;
            score = _score;
        }
    }
    /// <summary>
    /// Can be set only inside this class and starts false.
    /// </summary>
    public bool haveFriendsScores { get; private set; }
    public void LoadFriendsScores()
    {
        Debug.Log( "CLgameCenterManager::LoadFriendsScores" );
        Debug.LogWarning("Not implemented on this platform");
    }
    public List<FriendsScore> GetFriendsScores()
    {
        // Returns the list only when haveFriendsScores is true and null otherwise, so callers must
        // handle null.
        return haveFriendsScores ? friendsScores : null;
    }
#endregion
}
