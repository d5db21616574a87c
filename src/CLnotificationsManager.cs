/*
 * Schedules local notifications through UTNotifications whenever the app loses focus. Each time,
 * it cancels everything already scheduled, then queues free-gift, train refuel, train repair,
 * upcoming sale and periodic random messages. Each message is localised through SmartLocalization
 * and delayed at least 60 seconds. RegisterForNotifications hooks the received-notification
 * handler and initialises the plugin. Scheduling is gated both by the component's enabled flag and
 * by the save data's notification setting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class CLnotificationsManager : MonoBehaviour
{
    public string freeGiftReadyKey;
    public string freeGiftReminderKey;

    public string trainRefuelledFormatKey;
    public string trainRepairedFormatKey;

    public string[] saleNotificationKeys;
    public string[] randomNotificationKeys;

    public int randomNotificationPeriodLengthDev;   //seconds
    public int randomNotificationPeriodLengthProd;  //seconds
    /// <summary>
    /// Needs no more entries than randomNotificationKeys, since each timing takes a distinct key.
    /// </summary>
    public int[] randomNotificationTimings;     //times are [timings] multiples of the notification period, brought forward by a random variance of up to 1/24 of the period

    public int freeGiftRepeatReminderTime;  //seconds

    /// <summary>
    /// Incremented for every scheduled notification and never reset, not even by
    /// CancelAllNotifications.
    /// </summary>
    private int nextID = 100;

    void OnEnable()
    {
        Debug.Log("CLnotificationsManager::OnEnable");
    }

    void OnDisable()
    {
        Debug.Log("CLnotificationsManager::OnDisable");
    }

    public void RegisterForNotifications()
    {
        // A disabled component neither subscribes the handler nor initialises the plugin.
        if(!enabled)
        {
            return;
        }

        UTNotifications.Manager.Instance.OnNotificationsReceived += OnNotificationsReceivedHandler;
		bool result = UTNotifications.Manager.Instance.Initialize(true,0);
		Debug.Log("UTNotifications Initialize: result = " + result);
		
		// check whether the user disabled notifications for this application
		bool notificationsEnabled = UTNotifications.Manager.Instance.NotificationsEnabled();
		Debug.Log("Notifications Enabled = " + notificationsEnabled);
	}

	void OnNotificationsReceivedHandler(IList<UTNotifications.ReceivedNotification> receivedNotifications)
	{
		Debug.Log ("NOTIFICATION(S) RECEIVED:");
		foreach (var receivedNotification in receivedNotifications)
		{
			Debug.Log("id:" + receivedNotification.id + " title:" + receivedNotification.title + " text:" + receivedNotification.text);
		}
	}

	public void CancelAllNotifications()
	{
		UTNotifications.Manager.Instance.CancelAllNotifications();
	}

    /// <summary>
    /// The text serves as both title and body.
    /// </summary>
    void addNotification(int timeToNotification, string text)
    {
        UTNotifications.Manager.Instance.ScheduleNotification(timeToNotification, text, text, nextID, null, "default");
        nextID++;
    }

    public void SetNotifications()
    {
    }

    void OnApplicationFocus(bool focus)
    {
        // Scheduling runs on focus loss, for example when the app goes to the background, so the
        // set reflects the save state at that moment.
        if(!focus)
        {
            Debug.Log("Starting setting notifications");
            doSetNotifications();
            Debug.Log("Finished setting notifications");
        }
    }

    void doSetNotifications()
    {
        if(!enabled)
            return;

        CLsaveData saveData = CLsaveData.GetInstance();
        if(!saveData.notificationsEnabled)
            return;

        // Clearing first keeps repeated focus losses from stacking copies of the same
        // notifications.
        CancelAllNotifications();

        //Free gift; and a second reminder later if not opened by then
        int timeToFreeGift = saveData.GetTimeToFreeGift();
        if(timeToFreeGift > 0)
        {
            // Example: a gift ready in 30 s with a reminder time of 3600 gives notifications at 60
            // s (clamped) and 3630 s.
            addNotification(Mathf.Max(60, timeToFreeGift), SmartLocalization.LanguageManager.Instance.GetTextValue(freeGiftReadyKey));
            addNotification(Mathf.Max(60, timeToFreeGift + freeGiftRepeatReminderTime), SmartLocalization.LanguageManager.Instance.GetTextValue(freeGiftReminderKey));
        }
        else
        {
            //Already got the free gift; just do the one notification
            addNotification(60, SmartLocalization.LanguageManager.Instance.GetTextValue(freeGiftReminderKey));
        }

        //Fuel and repair
        CLsaveData.OwnedTrain refuelTrain = null;
        int timeToTrainRefuel = saveData.GetTimeToNextTrainRefuelled(out refuelTrain);
        // Only a train with a positive wait is announced; the format text receives the localised
        // train name as {0}.
        if(refuelTrain!=null && timeToTrainRefuel>0)
        {
            string trainName = SmartLocalization.LanguageManager.Instance.GetTextValue(refuelTrain.trainType.trainNameKey);
            string notificationText = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue(trainRefuelledFormatKey), trainName);
            addNotification(Mathf.Max(60, timeToTrainRefuel), notificationText);
        }

        CLsaveData.OwnedTrain repairTrain = null;
        int timeToTrainRepair = saveData.GetTimeToNextTrainRepaired(out repairTrain);
        if(repairTrain!=null && timeToTrainRepair>0)
        {
            string trainName = SmartLocalization.LanguageManager.Instance.GetTextValue(repairTrain.trainType.trainNameKey);
            string notificationText = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue(trainRepairedFormatKey), trainName);
            addNotification(Mathf.Max(60, timeToTrainRepair), notificationText);
        }
        
        //Sales
        int timeNow = CLutil.GetCurrentTimestamp();
        // Shuffles the sale key indices by ordering them on Random.value; a new order is drawn on
        // every call.
        int[] consistentRandomOrderSaleNotifications = System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Range(0, saleNotificationKeys.Length), x => Random.value).ToArray();
        int currentConsistentRandomOrderSaleNotification = 0;
        foreach(CLsaveData.SaleDetails saleDetails in saveData.scheduledSales)
        {
            // Sales that have already started, or start this second, get no notification.
            if(saleDetails.startTime > timeNow)
            {
                string notificationText = SmartLocalization.LanguageManager.Instance.GetTextValue(saleNotificationKeys[consistentRandomOrderSaleNotifications[currentConsistentRandomOrderSaleNotification]]);
                addNotification(Mathf.Max(60, saleDetails.startTime - timeNow), notificationText);
                // Cycles through the shuffled keys, so with 3 keys and 5 future sales, the 4th and
                // 5th sales reuse the first two keys.
                currentConsistentRandomOrderSaleNotification = (currentConsistentRandomOrderSaleNotification + 1) % consistentRandomOrderSaleNotifications.Length;
            }
        }
        
        //Random timing notifications
        int currentRandomNotificationPeriodLength = Debug.isDebugBuild ? randomNotificationPeriodLengthDev : randomNotificationPeriodLengthProd;
        // Reuses the array to hold a shuffled pick of distinct random-notification keys, one for
        // each timing.
        consistentRandomOrderSaleNotifications = System.Linq.Enumerable.Take(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Range(0, randomNotificationKeys.Length), x => Random.value), randomNotificationTimings.Length).ToArray();
        for(int i=0; i<randomNotificationTimings.Length; i++)
        {
            int timeToRandomNotification = currentRandomNotificationPeriodLength * randomNotificationTimings[i];
            // Example: a period of 86400 and a timing of 1 give variance min(21600, 3600) = 3600,
            // so the notification lands between 82801 and 86400 s. The quarter cap only binds for
            // a timing of 0, which leaves no variance and falls back to the 60 s floor.
            int randomVariance = Mathf.Min(timeToRandomNotification/4, currentRandomNotificationPeriodLength/24);
            timeToRandomNotification = timeToRandomNotification - Random.Range(0, randomVariance);
            string notificationText = SmartLocalization.LanguageManager.Instance.GetTextValue(randomNotificationKeys[consistentRandomOrderSaleNotifications[i]]);
            addNotification(Mathf.Max(60, timeToRandomNotification), notificationText);
        }
    }
}
