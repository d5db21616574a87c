/*
 * Picks a free gift at random, weighted by each inspector entry's probability. An ExtraCarriage
 * gift gets weight zero when the current train cannot take another carriage.
 */
using UnityEngine;

using System;

public class CLfreeGifts : MonoBehaviour
{
	[Serializable]
	public class FreeGift
	{
		public string editorLabel;
        public string nameKey;
        public string subtitleKey;
		public GameObject prefab;
		public e_freeGiftType type;
		public int parameter;
		public int parameter2;
        public int probability;
	}
	public FreeGift[] freeGifts;

	public enum e_freeGiftType
	{
		Coins,
		ExtraCarriage,
        TimedCoinMultiplier,
        TrainRefuel,
        TrainRepair,
	}

	/// <summary>
	/// Builds running totals and takes the first one that is above r. Weights 5, 0 and 15 give
	/// totals 5, 5 and 20, so r below 5 picks entry 0 and r from 5 up picks entry 2. The
	/// zero-weight entry can never win, because its total equals the one before it. If every weight
	/// is zero, r is 0, no total is above it, and the first entry is returned.
	/// </summary>
	public FreeGift ChooseFreeGift()
	{
		float[] cumulativeProbabilties = new float[freeGifts.Length];
		float probabilitySum = 0.0f;
		for ( int i=0; i<freeGifts.Length; i++ )
		{
            float probability = freeGifts[i].probability;
            if ( freeGifts[i].type == e_freeGiftType.ExtraCarriage &&
                !CLsaveData.GetInstance().currentTrain.CanAddCarriage()
                )
            {
                probability = 0.0f;
            }

            probabilitySum += probability;
			cumulativeProbabilties[i] = probabilitySum;
		}
		float r = UnityEngine.Random.Range( 0.0f, probabilitySum );
		for ( int i=0; i<freeGifts.Length; i++ )
		{
			if ( r < cumulativeProbabilties[i] )
			{
				return freeGifts[i];
			}
		}

		return freeGifts[0];
	}
}
