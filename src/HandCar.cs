/*
 * Holds the two seats where CloudCtrl.CreateHandlerCar parents the hand car's characters.
 */
using UnityEngine;

public class HandCar : MonoBehaviour {
	public Transform characterLocator1;
	public Transform characterLocator2;
}
