/*
 * Passes the gift's reveal and finish events on to the game's free-gift UI.
 */
using UnityEngine;

public class CLgiftBox : MonoBehaviour
{
    void OnGiftRevealed()
    {
        Game.GetInstance().gameUI_freeGift.OnGiftRevealed();
    }

    void OnGiftFinished()
    {
        Game.GetInstance().gameUI_freeGift.OnGiftFinished();
    }
}
