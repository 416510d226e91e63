/*
 * Creates one notification toast for each message and parents it under the HUD's notification
 * list. Each new toast is placed first in sibling order, ahead of older ones.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class NotificationModel : Singleton<NotificationModel>
{
    private void Awake()
    {
        this.allNotifications = new List<Notification>();
    }

    public void ShowNotification(string iMessage, float iDestroyTime = 5f)
    {
        Notification component = Object.Instantiate<GameObject>(this.notificationPrefab).GetComponent<Notification>();
        component.InitWithText(iMessage, iDestroyTime);
        component.transform.SetParent(Singleton<HUD>.instance.notificationScrollList, false);
        component.transform.SetAsFirstSibling();
    }

    public GameObject notificationPrefab;
    private List<Notification> allNotifications;
}
