/*
 * Bobs this object around its starting local position and spins it about its y axis using the
 * game's delta time; bounceSpeed 160 gives one cycle every 2.25 seconds.
 */
using UnityEngine;

public class RotateAndBounce : MonoBehaviour
{
	public float rotateSpeed = 90f;
	public float bounceSpeed = 160f;
	public float bounceAmount = 0.1f;

	private Vector3 startPos;
	private float phase;

	void Start()
	{
		startPos = transform.localPosition;
		phase = 0f;
	}

	void Update()
	{
		float dt = GameManager.GetInstance().GetGameDeltaTime();

		phase += dt * bounceSpeed;

		Vector3 myPos = startPos;
		myPos.y += Mathf.Sin( phase * Mathf.Deg2Rad ) * bounceAmount;
		transform.localPosition = myPos;

		transform.Rotate( 0f, dt * rotateSpeed, 0f );
	}
}
