/*
 * Holds inspector references to the game, purchase and game-center managers, with no behaviour.
 */
using UnityEngine;


public class CLbuildSettings : MonoBehaviour
{
	public GameManager gameManager;
	public CLpurchaseManager purchaseManager;
    public CLgameCenterManager gameCenterManager;
}
