using UnityEngine;

/// <summary>
/// Local push notifications (retention, crate ready, fans challenge). There is no notification service
/// here: a scheduled notification is logged with its localized text.
/// </summary>
public static class LocalNotificationManager
{
    public static void SetLocalNotification(string locKey, int delaySeconds)
    {
        Debug.Log("[LOCAL NOTIFICATION MANAGER] Scheduled '" + locKey + "' in " + delaySeconds + " s: " + LocalizedString.GetText(locKey));
    }

    public static void CancelNotification(string locKey)
    {
        Debug.Log("[LOCAL NOTIFICATION MANAGER] Cancelled '" + locKey + "'");
    }
}
