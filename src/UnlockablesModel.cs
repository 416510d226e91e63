/*
 * Loads unlockable definitions from the "UnlockablesInfo" info doc and numbers the kept rows 0, 1,
 * 2 and so on in row order. It keeps a window of up to ten ids the player can buy next. A purchase
 * checks the player's money and applies the effect to the business, skill, player or bonus model.
 * It then removes the id and tops the window up from the next id not yet shown. The window and
 * that next id are saved as local data, and loading them refills the window and refreshes the HUD.
 * RefreshCurrentUnlockables reads currentUnlockables, which is only assigned by LoadSaveDictLocal,
 * so a load must come before any refresh or purchase.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON.NextGen;
using MiviTorSDK;

public class UnlockablesModel : Singleton<UnlockablesModel>, ISavableLocal
{
    /// <summary>
    /// Size of the buy window; RefreshCurrentUnlockables fills up to this many entries.
    /// </summary>
    public const int UNLOCKABLES_SHOW_COUNT = 10;
    /// <summary>
    /// Both the first parsed id and the list index of the window's front entry, which is the one
    /// buy-all and the affordability check use.
    /// </summary>
    public const int FIRST_ID = 0;

    /// <summary>
    /// Keyed by the sequential id given in ParseInfoDoc, so the keys run 0..Count-1 with no gaps.
    /// </summary>
    Dictionary<int, UnlockableInfo> allUnlockablesInfo;
    /// <summary>
    /// Ids on offer, in the order they were shown; purchases remove entries from any position.
    /// </summary>
    public List<int> currentUnlockables { get; private set; }

    /// <summary>
    /// Next id to show; every id below it has already entered the window. Saved under the key
    /// "lastUnlockableID".
    /// </summary>
    int lastShownUnlockableID = FIRST_ID;

    /// <summary>
    /// Called after each successful purchase with the info that was bought.
    /// </summary>
    public Action<UnlockableInfo> UnlockableChangedDelegate;

    /// <summary>
    /// Highest ID parsed.
    /// </summary>
    int lastAvailableUnlockableID;

    void Awake()
    {
        ParseInfoDoc();
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public SaveDict GetSaveDictLocal()
    {
        SaveDict saveDict = new SaveDict();
        saveDict["currentUnlockables"] = currentUnlockables;
        saveDict["lastUnlockableID"] = lastShownUnlockableID;
        return saveDict;
    }

    public void LoadSaveDictLocal(SaveDict saveDict)
    {
        this.currentUnlockables = saveDict.GetValueOrEmpty<List<int>>("currentUnlockables");
        this.lastShownUnlockableID = saveDict.GetValueOrDefault<int>("lastUnlockableID", FIRST_ID);
        // Tops a loaded window back up to ten from lastShownUnlockableID, so a save holding fewer
        // entries is refilled.
        RefreshCurrentUnlockables(needToRefreshHUD: true);
    }

    void ParseInfoDoc()
    {
        allUnlockablesInfo = new Dictionary<int, UnlockableInfo>();

        InfoDoc infoDoc = InfoDocs.GetInfoDoc("UnlockablesInfo");
        // Only advanced for kept rows, so skipped rows leave no holes: with rows None, A and B, A
        // gets 0 and B gets 1.
        int tempID = 0;
        for (int rowIndex = 0; rowIndex < infoDoc.GetRowCount(); rowIndex++)
        {
            UnlockableType unlockableType;
            infoDoc.TryGetCell<UnlockableType>(rowIndex, "Type", out unlockableType, requireNoDefaultArg: false);

            if (unlockableType == UnlockableType.None)
            {
                continue;
            }

            double cost;
            infoDoc.TryGetCell<double>(rowIndex, "Cost", out cost, requireNoDefaultArg: false);

            int itemID;
            infoDoc.TryGetCell<int>(rowIndex, "ItemID", out itemID, requireNoDefaultArg: false);

            float amount;
            // Amount falls back to 1 when the cell can't be read.
            if (!infoDoc.TryGetCell<float>(rowIndex, "Amount", out amount, requireNoDefaultArg: false))
            {
                amount = 1f;
            }

            string name;
            // Name is read with requireNoDefaultArg set, and "Default" is used when the read
            // fails.
            if (!infoDoc.TryGetCell<string>(rowIndex, "Name", out name, requireNoDefaultArg : true))
            {
                name = "Default";
            }

            UnlockableInfo unlockableInfo = new UnlockableInfo();
            unlockableInfo.InitInfo(tempID, unlockableType, cost, itemID, amount, name);
            allUnlockablesInfo[tempID] = unlockableInfo;

            // After the loop this holds the highest id given, which AddNextCurrentUnlockable uses
            // as its upper bound.
            lastAvailableUnlockableID = tempID;

            tempID++;
        }
    }

    public void RefreshCurrentUnlockables(bool needToRefreshHUD = true)
    {
        // Fills only the free slots. With 7 entries on offer, 3 are added, or fewer if ids run
        // out; a window already at ten adds nothing.
        int showCountToAdd = UNLOCKABLES_SHOW_COUNT - currentUnlockables.Count;
        for (int i = 0; i < showCountToAdd; i++)
        {
            AddNextCurrentUnlockable();
        }
        if (needToRefreshHUD)
        {
            HUD.instance.RefreshAllUnlockables();
        }
    }

    void AddNextCurrentUnlockable()
    {
        // Once every parsed id has been shown this adds nothing, and the window shrinks with each
        // purchase.
        if (lastShownUnlockableID <= lastAvailableUnlockableID)
        {
            AddToCurrentUnlockable(lastShownUnlockableID);
            lastShownUnlockableID++;
        }
    }

    public int GetUnlockableCount()
    {
        // Ids shown minus ids still on offer, which is the number removed by purchases: with 15
        // shown and 10 on offer, this returns 5.
        return lastShownUnlockableID - currentUnlockables.Count;
    }

    public int GetTotalUnlockableCount()
    {
        return allUnlockablesInfo.Count;
    }

    void AddToCurrentUnlockable(int iID)
    {
        currentUnlockables.Add(iID);
    }

    public UnlockableInfo GetUnlockablesInfo(int unlockableID)
    {
        // An id at or beyond the entry count logs an error and returns the id 0 entry instead.
        UnlockableInfo unlockablesInfo = this.allUnlockablesInfo[FIRST_ID];

        if (unlockableID < allUnlockablesInfo.Count)
        {
            unlockablesInfo = this.allUnlockablesInfo[unlockableID];
        }
        else
        {
            Debug.LogError("Can't find unlockable id:" + unlockableID);
        }
        
        return unlockablesInfo;
    }

    public void BuyAllUnlockables()
    {
        bool success = true;
        int unlockableBoughtCount = 0;
        // Keeps buying the front entry with HUD updates off. Each success refills the window, so
        // the next pass tries the next id, and the loop stops at the first failed buy: not enough
        // money or an empty window.
        while (success)
        {
            success = BuyUnlockable(FIRST_ID, needToUpdateHUD : false);
            if (success)
            {
                unlockableBoughtCount++;
            }
        }

        // One notification and one HUD refresh for the whole batch instead of one per purchase.
        if (unlockableBoughtCount >= 1)
        {
            string purchasedUnlockablesMessage = LocalizationModel.GetLocalizedString(string.Empty);
            purchasedUnlockablesMessage = "Purchased " + unlockableBoughtCount + " new unlockables";
            NotificationModel.instance.ShowNotification(purchasedUnlockablesMessage, 3f);
        }

        RefreshCurrentUnlockables(needToRefreshHUD: true);
    }

    public bool CanBuyAtLeastOneUnlockabe()
    {
        bool canBuy = false;
        // Checks only the front entry's cost, the same entry BuyAllUnlockables buys.
        if (currentUnlockables.Count >= 1)
        {
            UnlockableInfo unlockableInfo = this.GetUnlockablesInfo(currentUnlockables[FIRST_ID]);
            if (PlayerModel.instance.money >= unlockableInfo.cost)
            {
                canBuy = true;
            }
        }

        return canBuy;
    }

    public bool BuyUnlockable(int listItemIndex, bool needToUpdateHUD = true)
    {
        bool success = false;
        // Out-of-range indexes return false. The log appears only in test mode and only when the
        // window isn't empty, so buy-all ending on an empty window stays quiet.
        if (listItemIndex < 0 || listItemIndex >= currentUnlockables.Count)
        {
            if (GameModel.isTestMode && currentUnlockables.Count != 0)
            {
                Debug.Log("Can't buy unlockable at index:" + listItemIndex);
            }
            return false;
        }

        UnlockableInfo unlockableInfo = GetUnlockablesInfo(currentUnlockables[listItemIndex]);
    
        // The effect, removal, achievement count, refill, notification and delegate happen only
        // when this call returns true.
        if (PlayerModel.instance.CheckEnoughMoneyThenSpend(unlockableInfo.cost, true))
        {
            ApplyUnlockableEffect(unlockableInfo);

            // The entry is removed before the refill below so the freed slot takes the next
            // unshown id.
            currentUnlockables.RemoveAt(listItemIndex);
            success = true;

            AchievementModel.instance.IncrementAccuUnlockables(amount : 1);
            // The refill goes through the same HUD flag, so batch buys skip the per-item HUD
            // refresh.
            RefreshCurrentUnlockables(needToRefreshHUD: needToUpdateHUD);

            if (needToUpdateHUD)
            {
                string message = LocalizationModel.GetLocalizedString(unlockableInfo.GetDescription());
                NotificationModel.instance.ShowNotification(message, 3f);
            }

            if (UnlockableChangedDelegate != null)
            {
                UnlockableChangedDelegate(unlockableInfo);
            }
        }

        return success;
    }

    public void ApplyUnlockableEffect(UnlockableInfo unlockableInfo)
    {
        int itemID = unlockableInfo.itemID;
        float amount = unlockableInfo.amount;
        // itemID is cast to BusinessID or SkillID depending on the type. AllProfit, TapProfit and
        // TapCost use only amount, and any type not listed has no effect.
        switch (unlockableInfo.unlockableType)
        {
            case UnlockableType.BuildingAutoCollect:
                BusinessModel.instance.ModifyAutoCollect((BusinessID)itemID, iAutoCollect: true);
                break;
            case UnlockableType.ThisBuildingCost:
                BusinessModel.instance.ModifyBaseCost((BusinessID)itemID, amount);
                break;
            case UnlockableType.ThisBuildingEarning:
                BusinessModel.instance.ModifyBaseProfit((BusinessID)itemID, amount);
                break;
            case UnlockableType.UnlockSkill:
                SkillModel.instance.UpgradeSkill((SkillID)itemID, 1);
                // Only unlocking a skill, not upgrading one, asks the tutorial controller whether
                // to show its menu.
                TutorialController.instance.CheckToShowSkillTutorialMenu((SkillID)itemID);
                break;
            case UnlockableType.UpgradeSkill:
                SkillModel.instance.UpgradeSkill((SkillID)itemID, 1);
                break;
            case UnlockableType.AllProfit:
                BusinessModel.instance.ModifyAllBaseProfit(amount);
                PlayerModel.instance.ModifyBaseProfit(amount);
                break;
            case UnlockableType.TapProfit:
                PlayerModel.instance.ModifyBaseProfit(amount);
                break;
            case UnlockableType.TapCost:
                BonusModel.instance.ModifyBonus(BonusType.TapCost, amount);
                break;
        }
    }

}
