/*
 * Picks count items from a list, favouring higher Weight. Each item scores Weight + 1 plus a
 * random draw below the total of those values, and the top count scores are returned highest
 * first.
 */
using System.Security.Cryptography;
using System;
using System.Collections.Generic;

public class AdsRandomHelper
{
	/// <summary>  
	/// 按加权概率随机抽取一定数量列表中的元素  
	/// </summary>  
	public static List<T> GetRandomList<T>(List<T> list, int count) where T : AdsRandomObject
	{
		//参数校验  
		if (null == list || list.Count < count || count <= 0)
		{
			// Invalid input returns the original list object, not a copy.
			return list;
		}
		//抽取元素<位置，加权值> 
		int allWeight = 0;
		for (int i = 0; i < list.Count; i++)
		{
			allWeight += list[i].Weight + 1;
		}

		System.Random random = new System.Random(GetRandomSeed());
		List<KeyValuePair<int, int>> weightPair = new List<KeyValuePair<int, int>>();
		for (int i = 0; i < list.Count; i++)
		{
			// Example: weights 0 and 9 give a total of 11, so the scores fall in 1..11 and 10..20;
			// the heavier item usually ranks first.
			int rndWeight = list[i].Weight + 1 + random.Next(0, allWeight);
			weightPair.Add(new KeyValuePair<int, int>(i, rndWeight));
		}
		//按权重降序  
		weightPair.Sort(delegate (KeyValuePair<int, int> kvp1, KeyValuePair<int, int> kvp2)
		{
			// Subtracting in this order sorts descending.
			return kvp2.Value - kvp1.Value;
		});

		List<T> randomList = new List<T>();

		for (int i = 0; i < count; i++)
		{
			T wRandom = list[weightPair[i].Key];
			randomList.Add(wRandom);
		}

		return randomList;
	}

	private static int GetRandomSeed()
	{
		byte[] bytes = new byte[4];
		System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
		rng.GetBytes(bytes);
		return BitConverter.ToInt32(bytes, 0);
	}
}
