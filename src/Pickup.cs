/*
 * Animates a collectible by bobbing and spinning its child, and passes itself to the game on any
 * trigger contact.
 */
using UnityEngine;

public class Pickup : MonoBehaviour
{
	public enum PickupType
	{
		Coin,
		Box
	};

	public PickupType pickupType;


	public float rotateSpeed = 90f;
	public float bounceSpeed = 160f;
	public float bounceAmount = 0.1f;

	private Transform movingChildTransform;
	private Vector3 startPos;
	private float phase;

	void Start()
	{
		phase = 0f;

		// The animation runs only with exactly one child; otherwise movingChildTransform stays
		// null and Update returns at once.
		if( transform.childCount == 1 )
		{
			movingChildTransform = transform.GetChild( 0 );
			// Stored as a world position, so the bob stays centred on where the child was at
			// Start.
			startPos = movingChildTransform.position;
		}
	}

	void Update()
	{
		if( movingChildTransform == null )
			return;

		float dt = GameManager.GetInstance().GetGameDeltaTime();

		phase += dt * bounceSpeed;

		Vector3 myPos = startPos;
		// phase is in degrees, so at bounceSpeed 160 one up-and-down cycle of height bounceAmount
		// takes 360 / 160 = 2.25 seconds of game time.
		myPos.y += Mathf.Sin( phase * Mathf.Deg2Rad ) * bounceAmount;
		movingChildTransform.position = myPos;

		movingChildTransform.Rotate( 0f, dt * rotateSpeed, 0f );
	}

	void OnTriggerEnter( Collider other )
	{
		Game.GetInstance().OnPickupCollision( this );
	}
}
