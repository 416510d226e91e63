/*
 * Schedules and cancels local notifications through GHPlugin, with a helper that builds a
 * retention reminder from localized text and the profit all businesses are estimated to earn over
 * the wait.
 */
using UnityEngine;

public class LocalNotificationController : Singleton<LocalNotificationController>
{
    public enum LocalNotificationType
    {
        None = -1,
        Retention1 = 0,
        Retention2 = 1,
        Retention3 = 2,
        General1 = 3,
        General2 = 4,
        General3 = 5,
        General4 = 6,
        FatCat = 7,
    }

    /// <summary>
    /// waitTime is in seconds: 3 days gives 3 * 86400 = 259200. A positive estimate fills the
    /// body's format placeholder in short form; otherwise the no-cash body is used, and on iOS the
    /// no-cash title too.
    /// </summary>
    public void SetRetentionNotification(int days, LocalNotificationType type)
    {
        int waitTime = days * 24 * 60 * 60;
        string title = GameModel.deviceType == DeviceType.iOS ? LocalizationModel.GetLocalizedString("NOTIFICATION_RETENTION_TITLE_IOS") : LocalizationModel.GetLocalizedString("NOTIFICATION_RETENTION_TITLE_ANDROID");
        string body = GameModel.deviceType == DeviceType.iOS ? LocalizationModel.GetLocalizedString("NOTIFICATION_RETENTION_BODY_IOS") : LocalizationModel.GetLocalizedString("NOTIFICATION_RETENTION_BODY_ANDROID");
        double estimatedProfit = BusinessModel.instance.EstimateAllBusinessProfitByTime(waitTime);
        if (estimatedProfit > 0)
        {
            body = string.Format(body, GHTool.ShowDoubleInShortString(estimatedProfit));
        }
        else
        {
            if (GameModel.deviceType == DeviceType.iOS)
            {
                title = LocalizationModel.GetLocalizedString("NOTIFICATION_RETENTION_TITLE_NO_CASH_IOS");
            }
            body = LocalizationModel.GetLocalizedString("NOTIFICATION_RETENTION_BODY_NO_CASH");
        }

        SetLocalNotification(waitTime, title, body, type);
    }

    public void SetLocalNotification(int waitTime, string title, string body, LocalNotificationType type)
    {
        // None (-1) is the only type below Retention1, so it schedules nothing; the type's value
        // becomes the notification ID, and the Android call is made whatever the device type.
        if (type < LocalNotificationType.Retention1)
        {
            return;
        }

        GHPlugin.ScheduleLocalAndroidNotification(waitTime, title, body, (int)type);
    }

    public void ClearAllLocalNotifications()
    {
        GHPlugin.CancelAllLocalAndroidNotification();
    }

    public void RegisterLocalNotification()
    {

    }
}
