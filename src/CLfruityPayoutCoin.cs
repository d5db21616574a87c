/*
 * Animates a UI coin that starts at a random point just above the top of its parent. It drifts
 * sideways, spins and falls, then destroys itself once it is below the bottom edge. The position
 * is stored as a normalized anchor, with min and max set to the same point, so the motion scales
 * with the parent's size.
 */
using UnityEngine;

public class CLfruityPayoutCoin : MonoBehaviour
{
	RectTransform rt;
	Vector2 anchor;
	Vector2 velocity;
	float rot;
	float rotSpeed;

	// Use this for initialization
	void Start ()
	{
		rt = GetComponent<RectTransform>();
		anchor = new Vector2( Random.Range( 0.2f, 0.8f ), Random.Range( 1.05f, 1.15f ) );
		velocity = Vector2.zero;
		velocity.x = Random.Range( -0.2f, 0.2f );
		rot = Random.Range( -180.0f, 180.0f );
		rotSpeed = Random.Range( -180.0f, 180.0f );
		setPositionAndRotation();
	}

	// Update is called once per frame
	void Update ()
	{
		float deltaTime = GameManager.GetInstance().GetUIDeltaTime();
		// Gravity is 2 parent-heights per second squared, using GameManager's UI delta time.
		velocity.y -= 2.0f*deltaTime;
		anchor += velocity * deltaTime;
		rot += rotSpeed * deltaTime;
		setPositionAndRotation();

		// An anchor y of -0.2 lies a fifth of the parent's height below its bottom edge, so the
		// coin is already off the parent before it is destroyed.
		if ( anchor.y < -0.2f )
		{
			Destroy( gameObject );
		}
	}

	void setPositionAndRotation()
	{
		rt.anchorMax = anchor;
		rt.anchorMin = anchor;
		Vector3 euler = transform.eulerAngles;
		euler.z = rot;
		transform.eulerAngles = euler;
	}
}
