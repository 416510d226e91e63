/*
 * Runs the bottom menu: it slides four tab panels in and out and keeps a counter badge for each
 * tab. Awake builds the Tab-keyed dictionaries of panels, buttons and scroll lists, hides every
 * scroll list and badge, wires the tab clicks, and shifts panel positions and list padding by the
 * HUD's vertical offset. PopulateScrollList fills the lists and starts a once-a-second coroutine
 * that recounts the tap and business badges. Counters are stored at index Tab minus one, so only
 * Tab values from 1 up to the badge array length have a counter.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class MenuBar : MonoBehaviour
{
    /// <summary>
    /// Zeroes the tab's counter slot and hides its badge. Returns true only when the count was
    /// above zero, so callers can tell whether anything was pending.
    /// </summary>
    private bool ClearNotificationCount(Tab iTab)
    {
        int index = ((int) iTab) - 1;
        if ((index < 0) || (index >= this.tabCounterIcons.Length))
        {
            return false;
        }
        bool flag = this.tabNotificationCounts[index] > 0;
        this.tabNotificationCounts[index] = 0;
        this.tabCounterIcons[index].SetActive(false);
        return flag;
    }

    /// <summary>
    /// Loops once a second for as long as the coroutine runs. Unlockables are counted as a leading
    /// run: counting stops at the first one that is not unlockable, so states yes, yes, no, yes
    /// give a tap badge of 2. Businesses are counted across the whole list, in any order.
    /// </summary>
    private IEnumerator CheckForNotifications()
    {
        while (true)
        {
            int count = 0;
            int index = 0;
            while (index < this.allUnlockableListItems.Count)
            {
                if (!this.allUnlockableListItems[index].IsUnlockable())
                {
                    break;
                }
                count++;
                index++;
            }
            this.SetNotificationCount(Tab.Tap, count);
            int unlockCount = 0;
            int i = 0;
            while (i < this.allBusinessListItems.Count)
            {
                if (this.allBusinessListItems[i].IsUnlockable())
                {
                    unlockCount++;
                }
                i++;
            }
            this.SetNotificationCount(Tab.Businesses, unlockCount);
            unlockCount = 0;
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Goes through SetNotificationCount so the badge text and visibility change with the count;
    /// index plus one turns the slot back into the same tab.
    /// </summary>
    public void IncreaseNotificationCount(Tab iTab, int amount = 1)
    {
        int index = ((int) iTab) - 1;
        if ((index < 0) || (index >= this.tabCounterIcons.Length))
        {
            return;
        }
        this.SetNotificationCount((Tab) (index + 1), this.tabNotificationCounts[index] + amount);
    }

    /// <summary>
    /// Same path as the increase; a result of zero or less takes SetNotificationCount's clearing
    /// branch.
    /// </summary>
    public void DecreaseNotificationCount(Tab iTab, int amount = 1)
    {
        int index = ((int) iTab) - 1;
        if ((index < 0) || (index >= this.tabCounterIcons.Length))
        {
            return;
        }
        this.SetNotificationCount((Tab) (index + 1), this.tabNotificationCounts[index] - amount);
    }

    public Tab GetActiveTab()
    {
        return this.activeTab;
    }

    private void Awake()
    {
        // Every badge starts hidden until a count is set.
        for (int i = 0; i < this.tabCounterIcons.Length; i++)
        {
            this.tabCounterIcons[i].SetActive(false);
        }
        // SwitchTab reads these dictionaries; a tab with no entry in allPanels has no panel to
        // move.
        this.allPanels[Tab.Tap] = this.tapPanel;
        this.allPanels[Tab.Businesses] = this.businessPanel;
        this.allPanels[Tab.Techs] = this.techPanel;
        this.allPanels[Tab.Perks] = this.perksPanel;
        this.allMenuButtons[Tab.Businesses] = this.businessMenuButton;
        this.allMenuButtons[Tab.Tap] = this.tapMenuButton;
        this.allMenuButtons[Tab.Techs] = this.techMenuButton;
        this.allMenuButtons[Tab.Perks] = this.perksMenuButton;
        this.allScrollLists[Tab.Businesses] = this.businessScrollList;
        this.allScrollLists[Tab.Tap] = this.tapScrollList;
        this.allScrollLists[Tab.Techs] = this.techCardGrid;
        this.allScrollLists[Tab.Perks] = this.perksScrollList;
        // All scroll lists start inactive; SwitchTab activates only the list of the tab it opens.
        using (Dictionary<Tab, RectTransform>.ValueCollection.Enumerator enumerator = this.allScrollLists.Values.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                enumerator.Current.gameObject.SetActive(false);
            }
        }
        this.businessTabButton.onClick.AddListener(delegate {
            Singleton<AdsModel>.instance.TabClicked();
            AudioController.instance.PlaySound(SoundEnum.ButtonClick, null, 1f);
            this.SwitchTab(Tab.Businesses, false);
        });
        this.tapTabButton.onClick.AddListener(delegate {
            Singleton<AdsModel>.instance.TabClicked();
            AudioController.instance.PlaySound(SoundEnum.ButtonClick, null, 1f);
            this.SwitchTab(Tab.Tap, false);
        });
        // Goes through OpenTechCardPanel, so a pending tech count also brings up the new
        // technology panel.
        this.techTabButton.onClick.AddListener(delegate {
            Singleton<AdsModel>.instance.TabClicked();
            AudioController.instance.PlaySound(SoundEnum.ButtonClick, null, 1f);
            this.OpenTechCardPanel(false);
        });
        // Unlike the other three buttons, this one does not call AdsModel.TabClicked.
        this.perksTabButton.onClick.AddListener(delegate {
            AudioController.instance.PlaySound(SoundEnum.ButtonClick, null, 1f);
            this.SwitchTab(Tab.Perks, false);
        });
        // Each panel's in and out positions move up by the HUD's Y difference. The same amount,
        // truncated to an int, is taken off the bottom padding of each list layout.
        float yDifference = HUD.GetYDifference();
        using (Dictionary<Tab, GameObject>.ValueCollection.Enumerator enumerator2 = this.allPanels.Values.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                // Panels without a UILocationInfo keep their positions.
                UILocationInfo component = enumerator2.Current.GetComponent<UILocationInfo>();
                if (component != null)
                {
                    UILocationInfo info2 = component;
                    info2.Pos_IN.y += yDifference;
                    UILocationInfo info3 = component;
                    info3.Pos_OUT.y += yDifference;
                }
            }
        }
        this.businessScrollList.GetComponent<LayoutGroup>().padding.bottom -= (int) yDifference;
        this.tapScrollList.GetComponent<LayoutGroup>().padding.bottom -= (int) yDifference;
        this.perksScrollList.GetComponent<LayoutGroup>().padding.bottom -= (int) yDifference;
        this.techCardGrid.GetComponent<LayoutGroup>().padding.bottom -= (int) yDifference;
    }

    /// <summary>
    /// Always switches to the tech tab first. The new technology panel is created only when the
    /// tech counter was above zero. That panel's Awake closes the menu again until its collect
    /// button reopens the tech tab with forceIn.
    /// </summary>
    public void OpenTechCardPanel(bool forceIn = false)
    {
        this.SwitchTab(Tab.Techs, forceIn);
        if (this.ClearNotificationCount(Tab.Techs))
        {
            Singleton<PanelModel>.instance.CreateNewTechnologyPanel();
        }
    }

    /// <summary>
    /// Creates the business, unlockable and six IAP items and starts the notification coroutine
    /// only on the first call; later calls just re-initialize the businesses.
    /// </summary>
    public void PopulateScrollList()
    {
        int businessCount = Singleton<BusinessModel>.instance.GetBusinessCount();
        // The flag is read before the list is assigned, because the list is never null afterwards
        // and could no longer mark a first call.
        bool isFirstCall = this.allBusinessListItems == null;
        if (isFirstCall)
        {
            this.allBusinessListItems = new List<BusinessListItem>();
            for (int j = 0; j < businessCount; j++)
            {
                GameObject obj2 = UnityEngine.Object.Instantiate<GameObject>(this.businessListItemPrefab);
                BusinessListItem component = obj2.GetComponent<BusinessListItem>();
                obj2.transform.SetParent(this.businessScrollList, false);
                this.allBusinessListItems.Add(component);
            }
        }
        // Item i is bound to BusinessID i+1, so business IDs start at 1 and follow item order.
        // This rebinding runs on every call.
        for (int i = 0; i < this.allBusinessListItems.Count; i++)
        {
            BusinessInfo businessInfo = Singleton<BusinessModel>.instance.GetBusinessInfo((BusinessID) (i + 1));
            this.allBusinessListItems[i].Initialize(businessInfo);
        }
        if (this.allUnlockableListItems == null)
        {
            this.allUnlockableListItems = new List<UnlockableListItem>();
            // Ten unlockable rows are created, and each receives its index, 0 to 9, through Init.
            for (int k = 0; k < 10; k++)
            {
                GameObject obj4 = UnityEngine.Object.Instantiate<GameObject>(this.unlockablesListItemPrefab);
                UnlockableListItem item = obj4.GetComponent<UnlockableListItem>();
                item.Init(k);
                item.transform.SetParent(this.tapScrollList, false);
                this.allUnlockableListItems.Add(item);
            }
        }
        // The tech card grid is re-initialized on every call, not only the first.
        this.techPanel.GetComponent<TechCardPanel>().InitTechCardPanel();
        if (isFirstCall)
        {
            for (int m = 0; m < 6; m++)
            {
                GameObject obj3 = UnityEngine.Object.Instantiate<GameObject>(this.iapListItemPrefab);
                IAPListItem item2 = obj3.GetComponent<IAPListItem>();
                // The loop counter is cast straight to IAPItem, giving values 0 to 5.
                item2.Initialize((IAPItem) m);
                obj3.transform.SetParent(this.perksScrollList, false);
            }
            // Started only after both item lists exist, because the coroutine reads them on its
            // first pass.
            base.StartCoroutine("CheckForNotifications");
        }
    }

    public void RefreshAllUnlockables()
    {
        // Does nothing before PopulateScrollList has built the list; null entries are skipped.
        if ((this.allUnlockableListItems != null) && (this.allUnlockableListItems.Count > 0))
        {
            for (int i = 0; i < this.allUnlockableListItems.Count; i++)
            {
                if (this.allUnlockableListItems[i] != null)
                {
                    this.allUnlockableListItems[i].Refresh();
                }
            }
        }
    }

    /// <summary>
    /// When the stored count is zero or less, the badge is shown first. A new count of zero or less
    /// then runs ClearNotificationCount, which hides the badge, and the new count is still stored
    /// and shown as text. Example: stored 0 and new 3 shows the badge with 3; stored 3 and new 0
    /// hides it and stores 0.
    /// </summary>
    public void SetNotificationCount(Tab iTab, int notifCount)
    {
        int index = ((int) iTab) - 1;
        if ((index < 0) || (index >= this.tabCounterIcons.Length))
        {
            return;
        }
        if (this.tabNotificationCounts[index] <= 0)
        {
            this.tabNotificationCounts[index] = 0;
            this.tabCounterIcons[index].SetActive(true);
        }
        if (notifCount <= 0)
        {
            this.ClearNotificationCount((Tab) (index + 1));
        }
        this.tabNotificationCounts[index] = notifCount;
        this.tabCountText[index].text = string.Empty + this.tabNotificationCounts[index];
    }

    public void ShowNotificationForBusiness(BusinessID businessID, string text)
    {
        // The ID minus one is the list index, matching the i+1 binding in PopulateScrollList.
        // There is no bounds or null check, so PopulateScrollList must have run first.
        this.allBusinessListItems[((int) businessID) - 1].ShowNotificationText(text);
    }

    public void SwitchTab(Tab tabIndex, bool forcedIn = false)
    {
        // Closed and lower values have no panel to retire. With forcedIn, an already active tab
        // that is requested again stays in place.
        if ((this.activeTab > Tab.Closed) && this.allPanels.ContainsKey(this.activeTab))
        {
            if (!forcedIn || (this.activeTab != tabIndex))
            {
                // The tab is copied into a local so that the completion callback hides the list of
                // the tab being closed, not whatever activeTab holds when the tween ends.
                Tab targetTab = this.activeTab;
                GHTool.StopTween(this.allPanels[this.activeTab]);
                Action onComplete = () => this.allScrollLists[targetTab].gameObject.SetActive(false);
                GHTool.MoveOut(this.allPanels[this.activeTab], this.activeTab == tabIndex, false, onComplete);
                if (this.allMenuButtons.ContainsKey(this.activeTab))
                {
                    this.allMenuButtons[this.activeTab].SetHighlight(false, true);
                }
            }
        }
        // Only a tab that has a panel and is not already active moves in. The second MoveIn
        // argument is true only when no tab was open before.
        if (this.allPanels.ContainsKey(tabIndex) && (this.activeTab != tabIndex))
        {
            GHTool.StopTween(this.allPanels[tabIndex]);
            GHTool.MoveIn(this.allPanels[tabIndex], this.activeTab == Tab.Closed);
            this.allScrollLists[tabIndex].gameObject.SetActive(true);
            if (this.allMenuButtons.ContainsKey(tabIndex))
            {
                this.allMenuButtons[tabIndex].SetHighlight(true, true);
            }
        }
        // Examples: active Perks, tap Perks gives Closed; active Perks with SwitchTab(Perks, true)
        // stays Perks; active Tap, tap Perks gives Perks. The result is saved to GameModel and
        // sent to TabSwitchedDelegate even when nothing changed.
        this.activeTab = (this.activeTab == tabIndex) && !forcedIn ? Tab.Closed : tabIndex;
        Singleton<GameModel>.instance.lastHudPanelIndex = (int) this.activeTab;
        if (this.TabSwitchedDelegate != null)
        {
            this.TabSwitchedDelegate(this.activeTab);
        }
    }

    public UnityEngine.UI.Button businessTabButton;
    public UnityEngine.UI.Button tapTabButton;
    public UnityEngine.UI.Button techTabButton;
    public UnityEngine.UI.Button perksTabButton;
    public MenuBarButton businessMenuButton;
    public MenuBarButton tapMenuButton;
    public MenuBarButton techMenuButton;
    public MenuBarButton perksMenuButton;
    public GameObject businessPanel;
    public GameObject tapPanel;
    public GameObject techPanel;
    public GameObject perksPanel;
    public RectTransform businessScrollList;
    public RectTransform perksScrollList;
    public RectTransform tapScrollList;
    public RectTransform techCardGrid;
    public GameObject businessListItemPrefab;
    public GameObject unlockablesListItemPrefab;
    public GameObject iapListItemPrefab;
    /// <summary>
    /// Null until PopulateScrollList first runs; that null is its first-call marker.
    /// </summary>
    protected List<BusinessListItem> allBusinessListItems;
    protected List<UnlockableListItem> allUnlockableListItems;
    /// <summary>
    /// The badge icon, text and count arrays are all indexed by Tab minus one. Bounds checks use
    /// tabCounterIcons' length, while tabNotificationCounts has four slots.
    /// </summary>
    public GameObject[] tabCounterIcons;
    public Text[] tabCountText;
    protected Tab activeTab;
    public Action<Tab> TabSwitchedDelegate;
    /// <summary>
    /// Filled in Awake with one entry for each of the four tabs.
    /// </summary>
    protected Dictionary<Tab, GameObject> allPanels = new Dictionary<Tab, GameObject>(4);
    protected Dictionary<Tab, MenuBarButton> allMenuButtons = new Dictionary<Tab, MenuBarButton>(4);
    protected Dictionary<Tab, RectTransform> allScrollLists = new Dictionary<Tab, RectTransform>(4);
    private int[] tabNotificationCounts = new int[4];
}
