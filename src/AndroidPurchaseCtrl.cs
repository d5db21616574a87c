/*
 * Turns a completed Android purchase into in-game rewards and saved purchase flags. A label, given
 * as a string or an enum, is looked up in the game's Android IAP data. The item's type picks a
 * payResult_ routine that grants coins, characters and trains and sets per-product save fields.
 * recordPay then marks one-time gifts as bought, and OnPurchaseSucceeded subscribers are told.
 * AndroidGiftIsBuy reads those same save flags, and all lasting state lives in the CLsaveData
 * singleton.
 */
using System;
using IapAndroidLabel = IapAndroidData.IapAndroidLabel;
using IpaAndroidItem = IapAndroidData.IpaAndroidItem;
public class AndroidPurchaseCtrl
{
	/// <summary>
	/// Created on the first getInstance call and reused by every later call.
	/// </summary>
	private static AndroidPurchaseCtrl instance;

	/// <summary>
	/// Raised last in AndroidPaySuc with the purchased item, after rewards are granted and flags
	/// recorded. It is not raised when the label has no configured item.
	/// </summary>
	public Action<IpaAndroidItem> OnPurchaseSucceeded;

	public static AndroidPurchaseCtrl getInstance()
	{
		if (AndroidPurchaseCtrl.instance == null)
		{
			AndroidPurchaseCtrl.instance = new AndroidPurchaseCtrl();
		}
		return AndroidPurchaseCtrl.instance;
	}

	/// <summary>
	/// Maps a product string to its enum value by exact, case-sensitive match. Any string not
	/// listed, including null, falls through with coin_2000 as the result.
	/// </summary>
	private IapAndroidLabel getLabelEnumByStr(string label)
	{
		IapAndroidLabel result = IapAndroidLabel.coin_2000;
		switch (label)
		{
		case "xinshouGift":
			result = IapAndroidLabel.xinshouGift;
			break;
		case "chaozhiGift":
			result = IapAndroidLabel.chaozhiGift;
			break;
		case "ganenGift":
			result = IapAndroidLabel.ganenGift;
			break;
		case "zhizunGift":
			result = IapAndroidLabel.zhizunGift;
			break;
		case "haohuaGift":
			result = IapAndroidLabel.haohuaGift;
			break;
		case "wangzheGift":
			result = IapAndroidLabel.wangzheGift;
			break;
		case "meiriGift":
			result = IapAndroidLabel.meiriGift;
			break;
		case "coin_2000":
			result = IapAndroidLabel.coin_2000;
			break;
		case "coin_6000":
			result = IapAndroidLabel.coin_6000;
			break;
		case "coin_15000":
			result = IapAndroidLabel.coin_15000;
			break;
		case "coin_30000":
			result = IapAndroidLabel.coin_30000;
			break;
		case "coin_60000":
			result = IapAndroidLabel.coin_60000;
			break;
		case "fuhuo":
			result = IapAndroidLabel.fuhuo;
			break;
		case "shoucikaimenfanbei":
			result = IapAndroidLabel.shoucikaimenfanbei;
			break;
		case "yongjiukaimenfanbei":
			result = IapAndroidLabel.yongjiukaimenfanbei;
			break;
		case "linshirenwufanbei":
			result = IapAndroidLabel.linshirenwufanbei;
			break;
		case "yongjiurenwufabei":
			result = IapAndroidLabel.yongjiurenwufabei;
			break;
		case "renwuwuxian":
			result = IapAndroidLabel.renwuwuxian;
			break;
		case "zunguitequan":
			result = IapAndroidLabel.zunguitequan;
			break;
		case "fengwujiutian":
			result = IapAndroidLabel.fengwujiutian;
			break;
		}
		return result;
	}

	/// <summary>
	/// Whole days since the Unix epoch in UTC, truncated by TimeSpan.Days, used as a day stamp for
	/// purchases; for example, 36 hours after the epoch gives 1.
	/// </summary>
	private int CurTimeDays()
	{
		return Convert.ToInt32((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).Days);
	}

	/// <summary>
	/// Sets the bought flag for gift-type labels and saves only when one was set. Coin packs and
	/// other labels fall to default and trigger no save, so AndroidGiftIsBuy keeps reporting them
	/// as not bought.
	/// </summary>
	private void recordPay(IapAndroidLabel label)
	{
		bool flag = true;
		switch (label)
		{
		case IapAndroidLabel.chaozhiGift:
			CLsaveData.GetInstance().chaozhiGigt = true;
			break;
		case IapAndroidLabel.ganenGift:
			CLsaveData.GetInstance().ganenGigt = true;
			break;
		case IapAndroidLabel.haohuaGift:
			CLsaveData.GetInstance().haohuaGigt = true;
			break;
		case IapAndroidLabel.meiriGift:
			CLsaveData.GetInstance().meiriGigt = true;
			break;
		case IapAndroidLabel.renwuwuxian:
			CLsaveData.GetInstance().missionWuxian = true;
			break;
		case IapAndroidLabel.wangzheGift:
			CLsaveData.GetInstance().wangzheGigt = true;
			break;
		case IapAndroidLabel.xinshouGift:
			CLsaveData.GetInstance().xinshouGigt = true;
			break;
		case IapAndroidLabel.yongjiukaimenfanbei:
			CLsaveData.GetInstance().yongjiuMissonReward = true;
			break;
		case IapAndroidLabel.zhizunGift:
			CLsaveData.GetInstance().zhizunGigt = true;
			break;
		case IapAndroidLabel.zunguitequan:
			CLsaveData.GetInstance().zunguitequanGift = true;
			break;
		default:
			flag = false;
			break;
		}
		if (flag)
		{
			CLsaveData.GetInstance().Save();
		}
	}

	/// <summary>
	/// Maps the string through getLabelEnumByStr, then reads the matching saved flag. Labels
	/// without a flag, including unknown strings (which map to coin_2000), return false.
	/// </summary>
	public bool AndroidGiftIsBuy(string label)
	{
		bool result = false;
		IapAndroidLabel labelEnumByStr = this.getLabelEnumByStr(label);
		switch (labelEnumByStr)
		{
		case IapAndroidLabel.chaozhiGift:
			result = CLsaveData.GetInstance().chaozhiGigt;
			break;
		case IapAndroidLabel.ganenGift:
			result = CLsaveData.GetInstance().ganenGigt;
			break;
		case IapAndroidLabel.haohuaGift:
			result = CLsaveData.GetInstance().haohuaGigt;
			break;
		case IapAndroidLabel.meiriGift:
			result = CLsaveData.GetInstance().meiriGigt;
			break;
		case IapAndroidLabel.renwuwuxian:
			result = CLsaveData.GetInstance().missionWuxian;
			break;
		case IapAndroidLabel.wangzheGift:
			result = CLsaveData.GetInstance().wangzheGigt;
			break;
		case IapAndroidLabel.xinshouGift:
			result = CLsaveData.GetInstance().xinshouGigt;
			break;
		case IapAndroidLabel.yongjiukaimenfanbei:
			result = CLsaveData.GetInstance().yongjiuMissonReward;
			break;
		case IapAndroidLabel.zhizunGift:
			result = CLsaveData.GetInstance().zhizunGigt;
			break;
		case IapAndroidLabel.zunguitequan:
			result = CLsaveData.GetInstance().zunguitequanGift;
			break;
		default:
			result = false;
			break;
		}
		return result;
	}

	/// <summary>
	/// Enum form of the check: returns the saved bought flag for labels that have one, and false
	/// for every other label.
	/// </summary>
	public bool AndroidGiftIsBuy(IapAndroidLabel label)
	{
		bool result = false;
		switch (label)
		{
		case IapAndroidLabel.chaozhiGift:
			result = CLsaveData.GetInstance().chaozhiGigt;
			break;
		case IapAndroidLabel.ganenGift:
			result = CLsaveData.GetInstance().ganenGigt;
			break;
		case IapAndroidLabel.haohuaGift:
			result = CLsaveData.GetInstance().haohuaGigt;
			break;
		case IapAndroidLabel.meiriGift:
			result = CLsaveData.GetInstance().meiriGigt;
			break;
		case IapAndroidLabel.renwuwuxian:
			result = CLsaveData.GetInstance().missionWuxian;
			break;
		case IapAndroidLabel.wangzheGift:
			result = CLsaveData.GetInstance().wangzheGigt;
			break;
		case IapAndroidLabel.xinshouGift:
			result = CLsaveData.GetInstance().xinshouGigt;
			break;
		case IapAndroidLabel.yongjiukaimenfanbei:
			result = CLsaveData.GetInstance().yongjiuMissonReward;
			break;
		case IapAndroidLabel.zhizunGift:
			result = CLsaveData.GetInstance().zhizunGigt;
			break;
		case IapAndroidLabel.zunguitequan:
			result = CLsaveData.GetInstance().zunguitequanGift;
			break;
		case IapAndroidLabel.fengwujiutian:
			result = CLsaveData.GetInstance().fengwujiutian;
			break;
		default:
			result = false;
			break;
		}
		return result;
	}

	/// <summary>
	/// Entry point for string labels; an unknown string is granted as coin_2000 because of
	/// getLabelEnumByStr's fallback.
	/// </summary>
	public void AndroidPaySuc(string label, bool isElsePay = false)
	{
		this.AndroidPaySuc(this.getLabelEnumByStr(label), isElsePay);
	}

	/// <summary>
	/// The order is fixed: look up the item, apply the type-specific reward, add the isElsePay
	/// bonus, record and save the bought flag, then notify listeners. Listeners therefore see the
	/// updated save state.
	/// </summary>
	public void AndroidPaySuc(IapAndroidLabel label, bool isElsePay = false)
	{
		IpaAndroidItem ipaAndroidItem = GameManager.GetInstance().iapAndroidData.getIpaAndroidItem(label);
		// No item is configured for this label, so nothing is granted, recorded or announced.
		if (ipaAndroidItem == null)
		{
			return;
		}
		int type = ipaAndroidItem.type;
		// The item's type selects the reward routine. A type outside 0 to 8 grants nothing, but
		// the label is still recorded and the event still fires.
		switch (type)
		{
		case 0:
			this.payResult_0(ipaAndroidItem);
			break;
		case 1:
			this.payResult_1(ipaAndroidItem);
			break;
		case 2:
			this.payResult_2(ipaAndroidItem);
			break;
		case 3:
			this.payResult_3(ipaAndroidItem);
			break;
		case 4:
			this.payResult_4(ipaAndroidItem);
			break;
		case 5:
			this.payResult_5(ipaAndroidItem);
			break;
		case 6:
			this.payResult_6(ipaAndroidItem);
			break;
		case 7:
			this.payResult_7(ipaAndroidItem);
			break;
		case 8:
			this.payResult_8(ipaAndroidItem);
			break;
		}
		// Adds a fixed 3000 on top of the item's own coins when isElsePay is true.
		if (isElsePay)
		{
			CLsaveData.GetInstance().AddMoney(3000, false, true);
		}
		this.recordPay(label);
		if (this.OnPurchaseSucceeded != null)
		{
			this.OnPurchaseSucceeded(ipaAndroidItem);
		}
	}

	/// <summary>
	/// Base reward reused by the other routines. It adds coins only when nonzero, then each listed
	/// character and train, and skips null arrays; it calls no Save of its own.
	/// </summary>
	private void payResult_0(IpaAndroidItem item)
	{
		if (item.coin != 0L)
		{
			CLsaveData.GetInstance().AddMoney(item.coin, false, true);
		}
		if (item.characterArry != null)
		{
			for (int i = 0; i < item.characterArry.Length; i++)
			{
				CLsaveData.GetInstance().AddCharacter(item.characterArry[i]);
			}
		}
		if (item.trainArry != null)
		{
			for (int j = 0; j < item.trainArry.Length; j++)
			{
				CLsaveData.GetInstance().AddOwnedTrain(item.trainArry[j]);
			}
		}
	}

	/// <summary>
	/// Base reward, then meiriGigt is set, fuhuoRemainCount gains 3 and meiriGiftBuyDayTime gets
	/// today's day number from CurTimeDays.
	/// </summary>
	private void payResult_1(IpaAndroidItem item)
	{
		this.payResult_0(item);
		CLsaveData.GetInstance().meiriGigt = true;
		CLsaveData.GetInstance().fuhuoRemainCount += 3;
		CLsaveData.GetInstance().meiriGiftBuyDayTime = this.CurTimeDays();
		CLsaveData.GetInstance().Save();
	}

	private void payResult_2(IpaAndroidItem item)
	{
	}

	private void payResult_3(IpaAndroidItem item)
	{
		this.payResult_0(item);
		// Increments only while openBuyCount is at most 1, so repeat purchases stop at 2: 0
		// becomes 1, 1 becomes 2, and 2 stays 2.
		if (CLsaveData.GetInstance().openBuyCount <= 1)
		{
			CLsaveData.GetInstance().openBuyCount++;
			CLsaveData.GetInstance().Save();
		}
	}

	private void payResult_4(IpaAndroidItem item)
	{
		this.payResult_0(item);
		// Jumps straight to 2, the same ceiling that payResult_3 stops at.
		CLsaveData.GetInstance().openBuyCount = 2;
		CLsaveData.GetInstance().Save();
	}

	private void payResult_5(IpaAndroidItem item)
	{
		this.payResult_0(item);
		// Base reward plus the buyThreeDayMissonReward flag, saved at once.
		CLsaveData.GetInstance().buyThreeDayMissonReward = true;
		CLsaveData.GetInstance().Save();
	}

	private void payResult_6(IpaAndroidItem item)
	{
		this.payResult_0(item);
		// Base reward plus the yongjiuMissonReward flag, which is also what AndroidGiftIsBuy reads
		// for yongjiukaimenfanbei.
		CLsaveData.GetInstance().yongjiuMissonReward = true;
		CLsaveData.GetInstance().Save();
	}

	private void payResult_7(IpaAndroidItem item)
	{
		this.payResult_0(item);
		// Base reward plus the missionWuxian flag, which is also the bought flag for renwuwuxian.
		CLsaveData.GetInstance().missionWuxian = true;
		CLsaveData.GetInstance().Save();
	}

	private void payResult_8(IpaAndroidItem item)
	{
		this.payResult_0(item);
		// Sets zunguitequanGift, adds 2 each to fuhuoRemainCount and
		// openDoorDoubleRewardRemainCount, and stamps the day with CurTimeDays.
		CLsaveData.GetInstance().zunguitequanGift = true;
		CLsaveData.GetInstance().fuhuoRemainCount += 2;
		CLsaveData.GetInstance().openDoorDoubleRewardRemainCount += 2;
		CLsaveData.GetInstance().zunguitequanGiftBuyDayTime = this.CurTimeDays();
		CLsaveData.GetInstance().Save();
	}
}
