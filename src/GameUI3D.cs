/*
 * Places friends' score labels in the 3D scene along the track, each at z = score × 2. Labels that
 * share a score are stacked, capped at maxSameScoringFriends per value, and labels the player has
 * passed are recolored. Start must run first, since it creates the list that the other methods
 * read.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameUI3D : MonoBehaviour {

	public RectTransform scoresContainer;
	public Color scoreBeatenColor;
	public GameObject prefab_score_text;

	private struct ScoreEntry {
		public int score;
		public GameObject gameObject;
	}
	private List<ScoreEntry> scores=null;

	public int maxSameScoringFriends = 3;

	// Use this for initialization
	void Start () {
		scores = new List<ScoreEntry> (20);
	}

	public int GetNumScoresWithValue (int score)
	{
		int count = 0;
		foreach (ScoreEntry scoreEntry in scores) {
			if (scoreEntry.score == score) {
				++count;
			}
		}
		return count;
	}

    private float getHeightOfScore(int score)
    {
        foreach(ScoreEntry current in scores)
        {
            if(current.score == score)
            {
                // Returns the world height of the first label found with that score, or 0 when
                // none exists.
                return current.gameObject.GetComponent<RectTransform>().position.y;
            }
        }
        return 0.0f;
    }

	public void AddScore (int score, string text)
    {
        // Trace for score 40: a label for 39 at y 3 gives 2.5. If the ground's safe height at z 80
        // is 4, that wins, and a second friend on 40 sits one unit higher at 5.
        float newHeight = getHeightOfScore(score - 1) - 0.5f;

        int numScoresWithValue = GetNumScoresWithValue(score);
		if (numScoresWithValue < maxSameScoringFriends) {
            
            GameObject newScoreText = Instantiate (prefab_score_text) as GameObject;
			Text text2D = newScoreText.GetComponent<Text> ();
            
			float minSafeHeight = GetComponent<GroundList> ().GetMinSafeHeightAtZ (score * 2f);
			float newHeightWithMinSafeHeight = Mathf.Max (newHeight, minSafeHeight);
			
			ScoreEntry newFriendScore = new ScoreEntry();
            newFriendScore.score = score;
			newFriendScore.gameObject = newScoreText;
			scores.Add (newFriendScore);
			text2D.text = text + "  " + score;
			text2D.transform.SetParent (scoresContainer, false);
			// The first sibling draws first on the canvas, so newer labels sit behind older ones.
			text2D.transform.SetAsFirstSibling ();
            text2D.transform.position = new Vector3 (0, newHeightWithMinSafeHeight + numScoresWithValue, score * 2);
		}
	}

	public void HandleCurrentScoreIncrease (int oldScore, int newScore)
	{
		for (int i=0; i<scores.Count; ++i) {
			ScoreEntry scoreEntry = scores [i];
			// The range is half-open: going from 10 to 13 recolors labels for 10, 11 and 12,
			// leaving 13 for the next increase.
			if (scoreEntry.score >= oldScore && scoreEntry.score < newScore) {
				Text score2D = scoreEntry.gameObject.GetComponent<Text> ();
				score2D.color = scoreBeatenColor;
			}
		}
	}

	public void ClearAllScores ()
	{
		// Removing from the end avoids shifting the remaining entries on each removal.
		while (scores.Count>0) {
			Destroy (scores [scores.Count - 1].gameObject);
			scores.RemoveAt (scores.Count-1);
		}
	}
	
	public void AddFriendsScores (int from, int to)
	{
		List<CLgameCenterManager.FriendsScore> friendsScores = GameManager.GetInstance ().GetComponent<CLgameCenterManager> ().GetFriendsScores ();
		if (friendsScores != null) {
			foreach (CLgameCenterManager.FriendsScore friendsScore in friendsScores) {
				// Both bounds are inclusive; a null list from the manager adds nothing.
				if (friendsScore.score >= from && friendsScore.score <= to) {
					AddScore (friendsScore.score, friendsScore.name);
				}
			}
		}
	}

    public void AddTestScores(int from, int to)
    {
        for (var i = from; i <= to;i++)
        {
            AddScore(i, "Test friend score");
        }
    }
}
