/*
 * Marks the transform where the next banner piece is attached.
 */
using UnityEngine;
public class BannerLocator : MonoBehaviour
{
	public Transform NextLocator;
}
