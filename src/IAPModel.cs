/*
 * Keeps the player's diamond balance as six obscured counters, four received and two spent, and
 * runs real-money diamond purchases through either Google Play billing or Amazon IAP, depending on
 * GameModel.isAmazonAppStore. Start subscribes the store callbacks and, a moment later, starts the
 * store. Product prices arrive from the inventory query, and a purchase is checked by the game
 * server before diamonds are granted. Before each server check the purchase data and signature are
 * saved as a backup, so an unanswered check is retried on the next purchase attempt or after a
 * failed response. Every balance change goes through the counters and then refreshes
 * DiamondDisplay or fires diamondChangedDelegate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using MiniJSON;
using Prime31;
using CodeStage.AntiCheat.ObscuredTypes;
using com.amazon.device.iap.cpt;

/// <summary>
/// In-App Purchase
/// </summary>
public class IAPModel : Singleton<IAPModel>, ISavableGlobal
{
    // Diamond === Start ===
    #region Diamond
    public ObscuredInt diamondSpentLocal { get; private set; }
    public ObscuredInt diamondSpentServer { get; private set; }
    public ObscuredInt diamondReceivedLocal { get; private set; }
    public ObscuredInt diamondReceivedAchievement { get; private set; }
    public ObscuredInt diamondReceivedNetworth { get; private set; }
    public ObscuredInt diamondReceivedServer { get; private set; }

    /// <summary>
    /// Balance is all received counters minus both spent counters. Example: received local 100,
    /// achievement 50, server 200, networth 30, spent local 80, spent server 40 gives 380 - 120 =
    /// 260.
    /// </summary>
    public int diamonds { get {return diamondReceivedLocal + diamondReceivedAchievement + diamondReceivedServer + diamondReceivedNetworth - (diamondSpentLocal + diamondSpentServer);} }

    /// <summary>
    /// Receives the new total after AddDiamond, AddDiamondsWithAnimation, SpendDiamond and
    /// SyncDiamondToServer, but not after the Set and Refund methods, which only refresh the
    /// display.
    /// </summary>
    public System.Action<int> diamondChangedDelegate;
    #endregion
    // Diamond === End ===

    // Private variables
    private Dictionary<IAPItem, IAPProduct> allIAPProducts; // Dictionary of IAPProduct (all data for all IAPs). This dict is created in InitIAPProducts and filled by queryInventorySucceededEvent. Get and cache IAPProducts instead of to call this dict frequently
    /// <summary>
    /// Indexed by the integer value of IAPItem. It is filled in InitIAPProducts before billing
    /// starts, because billingSupportedEvent queries the store with this array.
    /// </summary>
    private string[] allIAPProductIdentifiers = new string[GHConst.IAP_TYPE_COUNT]; // Array of all IAP identifiers
    private Dictionary<IAPItem, int> allRewardedIAPs = new Dictionary<IAPItem, int>(); // Contains all IAPs received from server
    /// <summary>
    /// Despite the name, it holds the raw purchase data JSON passed to VerifyIAPReceipt. A
    /// non-empty value means a verification is still pending, and it makes PurchaseIAP retry
    /// instead of buying again.
    /// </summary>
    private string backupIAPIdentifier = string.Empty; // Anti-cheat, used to verify previous attempt receipt. Save in CurrencyData
    /// <summary>
    /// Holds the purchase signature passed to VerifyIAPReceipt, stored alongside the purchase data
    /// above.
    /// </summary>
    private string backupIAPReceipt = string.Empty; // Anti-cheat, used to verify previous attempt receipt. Save in CurrencyData
    private PurchaseType lastIAPConvertType = PurchaseType.Bank; // Used for item transaction analytics. Save in CurrencyData
    private string lastConvertNote = string.Empty; // Used for analytics note. Save in CurrencyData
    private bool backUpIAPChecked = false; //Prevent spamming switch in the IAP panel. Do not need to save
    /// <summary>
    /// Set by the Amazon user data callbacks. PurchaseIAP refuses Amazon purchases while it is null
    /// or empty.
    /// </summary>
    private string amzUserIdentity = string.Empty;
    /// <summary>
    /// Filled with every SKU reported by AmazonGetProductDataHandler. Entries are only appended, so
    /// a repeated product data response adds duplicates, which the membership check in PurchaseIAP
    /// tolerates.
    /// </summary>
    private List<string> amazonIAPAvailable = new List<string>();

    // For spending analytics / engagement score
    public bool iAPModelInitialized { get; private set; }
    public int iapPurchaseCount { get; private set; }
    public float iapSpendingInUSD { get; private set; }
    public int serverRewardedDiamondCount { get; private set; } // Count of diamonds rewarded by server. Acquired but not used

    public System.Action iAPLoadedDelegate;

    /// <summary>
    /// Delegates are subscribed right away while store setup waits 0.1 s in a coroutine, so the
    /// handlers are in place before any billing event can fire.
    /// </summary>
    void Start()
    {
        iAPModelInitialized = false;
        StartCoroutine(InitIAPProductsSoon());
        AddDelegates();
    }

    /// <summary>
    /// RemoveDelegates picks which store to unsubscribe from the same flag AddDelegates used, so
    /// the flag must not change between Start and OnDestroy.
    /// </summary>
    void OnDestroy()
    {
        RemoveDelegates();
    }

    #region Saving
    /// <summary>
    /// Obscured counters are cast to plain ints for saving under short keys. LoadSaveDictGlobal
    /// must read the same keys.
    /// </summary>
    public SaveDict GetSaveDictGlobal()
    {
        SaveDict saveDict = new SaveDict();
        saveDict.Add("dsLo", (int)diamondSpentLocal);
        saveDict.Add("dsSe", (int)diamondSpentServer);
        saveDict.Add("drLo", (int)diamondReceivedLocal);
        saveDict.Add("drAc", (int)diamondReceivedAchievement);
        saveDict.Add("drNe", (int)diamondReceivedNetworth);
        saveDict.Add("drSe", (int)diamondReceivedServer);
        saveDict.Add("iapPurchaseCount", iapPurchaseCount);
        saveDict.Add("iapSpendingInUSD", iapSpendingInUSD);
        saveDict.Add("allRewardedIAPs", allRewardedIAPs);
        saveDict.Add("serverRewardedDiamondCount", serverRewardedDiamondCount);
        saveDict.Add("backupIAPIdentifier", backupIAPIdentifier);
        saveDict.Add("backupIAPReceipt", backupIAPReceipt);
        saveDict.Add("lastIAPConvertType", lastIAPConvertType);
        saveDict.Add("lastConvertNote", lastConvertNote);
        return saveDict;
    }

    /// <summary>
    /// Each missing key falls back to zero or empty, so an old or fresh save starts with a zero
    /// balance. A missing convert type loads as Unknown, not the field's initial Bank.
    /// </summary>
    public void LoadSaveDictGlobal(SaveDict saveDict)
    {
        diamondSpentLocal = saveDict.GetValueOrDefault<int>("dsLo", 0);
        diamondSpentServer = saveDict.GetValueOrDefault<int>("dsSe", 0);
        diamondReceivedLocal = saveDict.GetValueOrDefault<int>("drLo", 0);
        diamondReceivedAchievement = saveDict.GetValueOrDefault<int>("drAc", 0);
        diamondReceivedNetworth = saveDict.GetValueOrDefault<int>("drNe", 0);
        diamondReceivedServer = saveDict.GetValueOrDefault<int>("drSe", 0);
        iapPurchaseCount = saveDict.GetValueOrDefault<int>("iapPurchaseCount", 0);
        iapSpendingInUSD = saveDict.GetValueOrDefault<float>("iapSpendingInUSD", 0);
        allRewardedIAPs = saveDict.GetValueOrEmpty<Dictionary<IAPItem, int>>("allRewardedIAPs"); // Default 0
        serverRewardedDiamondCount = saveDict.GetValueOrDefault<int>("serverRewardedDiamondCount", 0);
        backupIAPIdentifier = saveDict.GetValueOrDefault<string>("backupIAPIdentifier", string.Empty);
        backupIAPReceipt = saveDict.GetValueOrDefault<string>("backupIAPReceipt", string.Empty);
        lastIAPConvertType = saveDict.GetValueOrDefault<PurchaseType>("lastIAPConvertType", PurchaseType.Unknown);
        lastConvertNote = saveDict.GetValueOrDefault<string>("lastConvertNote", string.Empty);
    }
    #endregion

    // Diamond === Methods === Start ===
    #region Diamond
    // Do not call this inside the model
    public void SetDiamondReceivedAchievement(int count)
    {
        // Overwrites rather than adds, refreshes the display, and does not fire
        // diamondChangedDelegate.
        diamondReceivedAchievement = count;
        DiamondDisplay.SetDiamondCount(diamonds, true);
    }

    public void SetDiamondSpentServer(int iServerCount)
    {
        diamondSpentServer = iServerCount;
        DiamondDisplay.SetDiamondCount(diamonds, true);
    }

    /// <summary>
    /// Lowers the server spent counter, which raises the balance. Example: spent server 50, refund
    /// 20 gives 30, so diamonds goes up by 20.
    /// </summary>
    public void RefundDiamondSpentServer(int count)
    {
        diamondSpentServer = diamondSpentServer - count;
        DiamondDisplay.SetDiamondCount(diamonds, true);
    }

    public void SetDiamondReceivedServer(int iServerCount)
    {
        diamondReceivedServer = iServerCount;
        DiamondDisplay.SetDiamondCount(diamonds, true);
    }
    // Use AddDiamond when player gain diamond. The diamond number is now visible and not flying
    public void AddDiamond(int iAmount, DiamondTransactionType iDiamondTransactionType)
    {
        // Zero does nothing. A negative amount is ignored and only raises an alert in test mode,
        // so the counters only ever grow through this method.
        if (iAmount > 0)
        {
            // Add to diamondReceivedXXX for analytics
            switch (iDiamondTransactionType)
            {
                case DiamondTransactionType.Achievement:
                    diamondReceivedAchievement = diamondReceivedAchievement + iAmount;
                    break;
                case DiamondTransactionType.Networth:
                    diamondReceivedNetworth = diamondReceivedNetworth + iAmount;
                    break;
                case DiamondTransactionType.Local:
                    diamondReceivedLocal = diamondReceivedLocal + iAmount;
                    break;
                case DiamondTransactionType.Server:
                    diamondReceivedServer = diamondReceivedServer + iAmount;
                    break;
            }
            // Fires after the counter is updated, so listeners see the new total. A transaction
            // type with no case here changes no counter but still fires the delegate and refreshes
            // the display.
            if (diamondChangedDelegate != null)
            {
                diamondChangedDelegate(diamonds);
            }
            DiamondDisplay.SetDiamondCount(diamonds, true);
        }
        else if (iAmount < 0 && GameModel.isTestMode)
        {
            Singleton<PanelModel>.instance.CreateAlertPanel("Can't add negative diamond!!");
        }
    }

    // Use AddDiamondsWithAnimation when player gain diamond. The diamond number is hidden and flying
    public void AddDiamondsWithAnimation(int iAmount, DiamondTransactionType iDiamondTransactionType)
    { 
        // Flies the diamonds from Vector3.zero. Use the three-argument overload to start the
        // animation at a UI position.
        AddDiamondsWithAnimation(iAmount, iDiamondTransactionType, Vector3.zero);
    }

    // Use AddDiamondsWithAnimation when player gain diamond. The diamond number is hidden and flying
    public void AddDiamondsWithAnimation(int iAmount, DiamondTransactionType iDiamondTransactionType, Vector3 uiPosition)
    { 
        if (iAmount > 0)
        {
            // Add to diamondReceivedXXX for analytics
            switch (iDiamondTransactionType)
            {
                case DiamondTransactionType.Achievement:
                    diamondReceivedAchievement = diamondReceivedAchievement + iAmount;
                    break;
                case DiamondTransactionType.Networth:
                    diamondReceivedNetworth = diamondReceivedNetworth + iAmount;
                    break;
                case DiamondTransactionType.Local:
                    diamondReceivedLocal = diamondReceivedLocal + iAmount;
                    break;
                case DiamondTransactionType.Server:
                    diamondReceivedServer = diamondReceivedServer + iAmount;
                    break;
            }
            if (diamondChangedDelegate != null)
            {
                diamondChangedDelegate(diamonds);
            }
            // Unlike AddDiamond, the displayed count is not set here. The flying diamonds
            // animation receives only the amount added.
            DiamondDisplay.ShowFlyingDiamonds(iAmount, uiPosition);
        }
        else if (iAmount < 0 && GameModel.isTestMode)
        {
            Singleton<PanelModel>.instance.CreateAlertPanel("Can't add negative diamond!!");
        }
    }

    public void SpendDiamond(int iAmount, DiamondTransactionType iDiamondTransactionType)
    {
        if (iAmount > 0)
        {
            // Only Local and Server spends are recorded. Spending with Achievement or Networth
            // changes no counter, so the balance stays the same, yet listeners and the display are
            // still notified.
            switch (iDiamondTransactionType)
            {
                case DiamondTransactionType.Local:
                    diamondSpentLocal = diamondSpentLocal + iAmount;
                    break;
                case DiamondTransactionType.Server:
                    diamondSpentServer = diamondSpentServer + iAmount;
                    break;
            }
            if (diamondChangedDelegate != null)
            {
                diamondChangedDelegate(diamonds);
            }
            DiamondDisplay.SetDiamondCount(diamonds, true);
        }
        else if (iAmount < 0 && GameModel.isTestMode)
        {
            Singleton<PanelModel>.instance.CreateAlertPanel("Can't spend negative diamond!!");
        }
    }

    public bool CheckEnoughDiamond(int amountNeeded, bool showFundingPanel = true)
    {
        // A shortfall logs the gap in test mode and, by default, opens the funding panel with the
        // full amount needed, not the gap. Example: need 30 with 20 owned logs 10 more and opens
        // the panel for 30.
        if (amountNeeded > diamonds)
        {
            if (GameModel.isTestMode)
            {
                Debug.Log("Not enough diamond. Need " + (amountNeeded - diamonds) + " more.");
            }
            if (showFundingPanel)
            {
                Singleton<PanelModel>.instance.CreateFundingPanel(amountNeeded);
            }
            return false;
        }
        else
        {
            return true;
        }
    }

    public bool CheckEnoughDiamondThenSpend(int amountNeeded, DiamondTransactionType iDiamondTransactionType, bool showFundingPanel = true)
    {
        // Spends only after the check passes. With showFundingPanel false, a shortfall returns
        // false with no UI.
        bool isEnough = CheckEnoughDiamond(amountNeeded, showFundingPanel);
        if (isEnough)
        {
            SpendDiamond(amountNeeded, iDiamondTransactionType);
        }
        return isEnough;
    }

    public void SyncDiamondToServer(ServerResponse result)
    {
        // Only keys present in the server response overwrite local counters, so a partial response
        // leaves the other counters as they were. The display is not refreshed here, only the
        // delegate.
        if (result.ContainsKey("diamond_spent_local"))
        {
            diamondSpentLocal = result.GetInt("diamond_spent_local");
        }
        if (result.ContainsKey("diamond_spent_server"))
        {
            diamondSpentServer = result.GetInt("diamond_spent_server");
        }
        if (result.ContainsKey("diamond_received_local"))
        {
            diamondReceivedLocal = result.GetInt("diamond_received_local");
        }
        if (result.ContainsKey("diamond_received_achievement"))
        {
            diamondReceivedAchievement = result.GetInt("diamond_received_achievement");
        }
        if (result.ContainsKey("diamond_received_net_worth"))
        {
            diamondReceivedNetworth = result.GetInt("diamond_received_net_worth");
        }
        if (result.ContainsKey("diamond_received_server"))
        {
            diamondReceivedServer = result.GetInt("diamond_received_server");
        }
        if (diamondChangedDelegate != null)
        {
            diamondChangedDelegate(diamonds);
        }
    }

    public int LocalDiamondsToCollect()
    {
        // The unclaimed part of the local allowance. Example: max 25 with 18 already received
        // returns 7. The result is negative if more was received than the current max.
        return GetMaxLocalDiamond() - diamondReceivedLocal;
    }

    public int GetNewTitleDiamond()
    {
        // Never negative: with the cap at or below what was already received, it returns 0.
        int rewardDiamond = 0;
        int maxDiamond = GetMaxNetworthDiamond(Singleton<AchievementModel>.instance.statsMaxNetworth);
        if (maxDiamond > diamondReceivedNetworth)
        {
            rewardDiamond = maxDiamond - diamondReceivedNetworth;
        }
        return rewardDiamond;
    }

    public void RefreshDiamondReceivedNetworth()
    {
        // Adds the unclaimed difference, so the received total reaches the cap. For example, a cap
        // of 60 with 40 received sets the total to 60.
        diamondReceivedNetworth = diamondReceivedNetworth + GetNewTitleDiamond();
    }

    public int GetMaxNetworthDiamond(double networth)
    {
        // The title tier is the whole decimal exponent of networth. Example: 2.5e7 gives Log10
        // about 7.4, cast to 7, and with diamondsPerTitleChange 10 the cap is 70.
        int networthExponent = (int)Math.Log10(networth);
        int diamond = networthExponent * ServerVarsModel.diamondsPerTitleChange;
        return diamond;
    }

    private int GetMaxLocalDiamond()
    {
        int maxLocalDiamondReward = 0;
        // Unregistered players get a max of 0. Registered ones get a base plus an increment per
        // whole day since registration. Example: base 5, increment 2, 10 days gives 25. A
        // registration time in the future counts as 0 days.
        if (Singleton<AccountModel>.instance.IsPlayerRegistered())
        {
            int daysChecked = (int)(GHTime.currentTimeUTC - Singleton<AccountModel>.instance.registeredTime).TotalDays;
            if (daysChecked < 0)
            {
                daysChecked = 0;
            }
            maxLocalDiamondReward = ServerVarsModel.localDiamondRewardBase + (ServerVarsModel.localDiamondRewardInc * daysChecked);
        }
        return maxLocalDiamondReward;
    }
    #endregion
    // Diamond === Methods === End ===

    void AddDelegates()
    {
        // Google and Amazon callbacks are exclusive. Only one store's handlers are ever attached,
        // chosen by the app store flag.
        if (!GameModel.isAmazonAppStore)
        {
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        }
        else
        {
            IAmazonIapV2 instance = AmazonIapV2Impl.Instance;
            instance.AddPurchaseResponseListener(this.AmazonPurchaseResponseHandler);
            instance.AddGetProductDataResponseListener(this.AmazonGetProductDataHandler);
            instance.AddGetUserDataResponseListener(this.AmazonGetUserDataResponseHandler);
        } 
    }

    void RemoveDelegates()
    {
        if (!GameModel.isAmazonAppStore)
        {
            GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
            GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        }
        else
        {
            IAmazonIapV2 instance = AmazonIapV2Impl.Instance;
            instance.RemovePurchaseResponseListener(this.AmazonPurchaseResponseHandler);
            instance.RemoveGetProductDataResponseListener(this.AmazonGetProductDataHandler);
            instance.RemoveGetUserDataResponseListener(this.AmazonGetUserDataResponseHandler);
        }
    }

    public bool IsPlayerCheap()
    {
        // Flags players who never bought an IAP yet have reached the server-set networth exponent
        // threshold. Any recorded purchase makes this false.
        if (iapPurchaseCount <= 0 && Singleton<AchievementModel>.instance.GetMaxNetworthExponent() >= ServerVarsModel.cheapPlayerNetworthExponent)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // For analytics
    public void SaveRewardedIAP(IAPItem iIAPItem)
    {
        // Counts how many times each item was rewarded. The first reward creates the entry with 1.
        if (allRewardedIAPs.ContainsKey(iIAPItem))
        {
            allRewardedIAPs[iIAPItem]++;
        }
        else
        {
            allRewardedIAPs[iIAPItem] = 1;
        }
    }

    IEnumerator InitIAPProductsSoon()
    {
        // The 0.1 s wait gives other singletons a frame to set up before the store starts.
        yield return new WaitForSeconds(0.1f);
        InitIAPProducts();
    }

    public void InitIAPProducts()
    {
        // Recreated on every call, so products from an earlier inventory query are dropped until
        // the next query succeeds.
        allIAPProducts = new Dictionary<IAPItem, IAPProduct>();
        for (int i = 0; i < GHConst.IAP_TYPE_COUNT; i++)
        {
            // Initiate all product identifiers
            allIAPProductIdentifiers[i] = GetIAPIdentifier((IAPItem)i);
        }
        if (!GameModel.isAmazonAppStore) //GoogleIAB INIT
        {
            // Google init is asynchronous. The inventory query follows from billingSupportedEvent,
            // not from here.
            GoogleIAB.init(GetGooglePubKey());
            if (GameModel.isTestMode)
            {
                Debug.Log("initing with pub key:" + GetGooglePubKey());
            }
        }
        else //Amazon In App Purchase Init
        {
            StartCoroutine(AmazonIAPInit());
        }
    }

    public static string GetGooglePubKey()
    {
        return "GOOGLE_PLAY_PUBLIC_KEY_PLACEHOLDER";
    }

    private void IAPProductInitializaedHandler()
    {
        // Set before the delegate runs, so listeners that read iAPModelInitialized see true.
        iAPModelInitialized = true;
        if (iAPLoadedDelegate != null)
        {
            iAPLoadedDelegate();
        }
    }
    #region Purchasing IAP === Start ===
    public void PurchaseIAP(IAPItem iIAPItem, PurchaseType _purchaseType, string _itemName)
    {
        if (GameModel.isTestMode)
        {
            Debug.Log("GH: Purchasing:" + GetIAPIdentifier(iIAPItem));
        }
        // Stored before the registration check, so analytics context is updated even when the
        // purchase is then refused.
        lastIAPConvertType = _purchaseType;
        lastConvertNote = _itemName;

        if (!Singleton<AccountModel>.instance.IsPlayerRegistered())
        {
            if (GameModel.isTestMode)
            {
                Debug.LogError("Can't purchase " + iIAPItem + " because player is not registered.");
            }
            return;
        }

        // A pending receipt blocks new purchases. The tap re-sends the saved receipt for
        // verification instead, and VerifyBackupIAP only does so once the account is synced to the
        // server.
        if (backupIAPIdentifier.Length > 0)
        {
            if (GameModel.isTestMode)
            {
                Debug.Log("There's still backup receipt to verify. Verifying it instead of making new purchase...");
            }
            VerifyBackupIAP();
        }
        else
        {
            if (!GameModel.isAmazonAppStore)
            {
                // Making a purchase request for the given IAP. If the item has been purchased yet, it will be consumed immediately
                GoogleIAB.purchaseProduct(GetIAPIdentifier(iIAPItem), Singleton<AccountModel>.instance.adID);   
            }
            else
            {
                // Amazon purchases need the SKU to appear in the product data list and a known
                // user id. Otherwise the request is only logged and no purchase starts.
                bool containIAP = false;
                string iapName = GetIAPIdentifier(iIAPItem);
                
                foreach (string name in amazonIAPAvailable)
                {
                    if (name.Equals(iapName))
                    {
                        Debug.Log("GH: Amazon SKU available! Making purchase request for " + iapName);
                        containIAP = true;
                        break;
                    }
                }
                
                if (containIAP && amzUserIdentity != null && !amzUserIdentity.Equals(string.Empty))
                {
                    SkuInput myInput = new SkuInput();
                    myInput.Sku = iapName;
                    AmazonIapV2Impl.Instance.Purchase(myInput);
                }
                else
                {
                    Debug.Log("GH: Amazon SKU not available or user ID missing - [SKU:" + iapName + "] User: " + amzUserIdentity);
                }
            }
        }

        // Runs for every path past the registration check, including the backup retry and the
        // refused Amazon case, blocking input for 4 s.
        ScreenBlocker.Add(4f, true);
    }
    #endregion
    // Purchasing IAP === Methods === Stop ===

    
    #region Getters and Setters
    public static string GetIAPIdentifier(IAPItem iIAPItem)
    {
        string str = string.Empty;
        // Identifiers are the bundle id, a dot and the enum name. GetIAPItemFromProductIdentifier
        // reverses this by stripping the same prefix.
        str = GameModel.bundleIdentifier + "." + iIAPItem.ToString();
        return str;
    }

    public IAPItem GetValueDiamondPack(int needAmount)
    {
        // Random.value is in [0,1]. Below 0.25 it offers pack 4 if that pack covers the need, and
        // below 0.55 it offers pack 5 if that covers it. Anything else gets pack 6. Example: 0.1
        // with a need larger than pack 4 falls through to the pack 5 check.
        float probability = UnityEngine.Random.value;
        if (probability < 0.25f && needAmount < IAPModel.GetIAPAmount(IAPItem.diamonds4))
        {
            return IAPItem.diamonds4;
        }
        else if (probability < 0.55f && needAmount < IAPModel.GetIAPAmount(IAPItem.diamonds5))
        {
            return IAPItem.diamonds5;
        }
        else
        {
            return IAPItem.diamonds6;
        }
    }

    public IAPItem GetCheapDiamondPack(int needAmount)
    {
        // Returns the smallest pack whose amount strictly exceeds the need, checked in ascending
        // order. Pack 6 is returned even when it does not cover the need.
        if (needAmount < IAPModel.GetIAPAmount(IAPItem.diamonds1))
        {
            return IAPItem.diamonds1;
        }
        else if (needAmount < IAPModel.GetIAPAmount(IAPItem.diamonds2))
        {
            return IAPItem.diamonds2;
        }
        else if (needAmount < IAPModel.GetIAPAmount(IAPItem.diamonds3))
        {
            return IAPItem.diamonds3;
        }
        else if (needAmount < IAPModel.GetIAPAmount(IAPItem.diamonds4))
        {
            return IAPItem.diamonds4;
        }
        else if (needAmount < IAPModel.GetIAPAmount(IAPItem.diamonds5))
        {
            return IAPItem.diamonds5;
        }
        else
        {
            return IAPItem.diamonds6;
        }
    }

    public static string GetDefaultIAPTitle(IAPItem iIAPItem)
    {
        string returnStr = string.Empty;
        returnStr = GetIAPAmount(iIAPItem) + " " + LocalizationModel.GetLocalizedString("DIAMONDS");
        return returnStr;
    }

    public static string GetDefaultIAPDescription(IAPItem iIAPItem)
    {
        // The description is the fixed string from GetAdsOffString for this item, which is empty
        // for diamonds1 and both special items.
        string returnStr = GetAdsOffString(iIAPItem);
        return returnStr;
    }

    // Try to get price from GoogleIAB
    public float GetIAPPrice(IAPItem iIAPItem)
    {
        float returnFloat = 0;
        // The store price string is parsed as a plain float. A missing product, a price that does
        // not parse, or a parsed value of 0 or less all fall back to the USD default for the item.
        if (allIAPProducts != null && allIAPProducts.ContainsKey(iIAPItem))
        {
            float.TryParse(allIAPProducts[iIAPItem].price, out returnFloat);
        }
        if (returnFloat <= 0)
        {
            returnFloat = GetDefaultIAPPriceInUSD(iIAPItem);
        }
        return returnFloat;
    }

    public string GetFormattedPrice(IAPItem iIAPItem)
    {
        // Always prefixes a dollar sign, even when the price came from the store listing.
        if (Singleton<IAPModel>.instance == null)
        {
            return "$" + GetDefaultIAPPriceInUSD(iIAPItem);
        }
        else
        {
            return "$" + GetIAPPrice(iIAPItem);
        }
    }

    public static float GetDefaultIAPPriceInUSD(IAPItem iIAPItem)
    {
        float returnFloat = 0;
        // Fixed USD fallback prices. Any item without a case here returns 0.
        switch (iIAPItem)
        {
        case IAPItem.diamonds1:
            returnFloat = 1.99f;
            break;
        case IAPItem.diamonds2:
            returnFloat = 4.99f;
            break;
        case IAPItem.diamonds3:
            returnFloat = 9.99f;
            break;
        case IAPItem.diamonds4:
            returnFloat = 24.99f;
            break;
        case IAPItem.diamonds5:
            returnFloat = 49.99f;
            break;
        case IAPItem.diamonds6:
            returnFloat = 99.99f;
            break;
        case IAPItem.special1:
            returnFloat = 4.99f;
            break;
        case IAPItem.special2:
            returnFloat = 19.99f;
            break;
        }
        return returnFloat;
    }

    public static int GetIAPAmount(IAPItem iIAPItem)
    {
        int returnInt = 0;
        // Each item maps to a fixed slot of the server-supplied iapRewards array, slots 0 to 7.
        // Items not listed return 0.
        if (iIAPItem == IAPItem.diamonds1)
        {
            returnInt = ServerVarsModel.iapRewards[0];
        }
        else if (iIAPItem == IAPItem.diamonds2)
        {
            returnInt = ServerVarsModel.iapRewards[1];
        }
        else if (iIAPItem == IAPItem.diamonds3)
        {
            returnInt = ServerVarsModel.iapRewards[2];
        }
        else if (iIAPItem == IAPItem.diamonds4)
        {
            returnInt = ServerVarsModel.iapRewards[3];
        }
        else if (iIAPItem == IAPItem.diamonds5)
        {
            returnInt = ServerVarsModel.iapRewards[4];
        }
        else if (iIAPItem == IAPItem.diamonds6)
        {
            returnInt = ServerVarsModel.iapRewards[5];
        }
        else if (iIAPItem == IAPItem.special1)
        {
            returnInt = ServerVarsModel.iapRewards[6];
        }
        else if (iIAPItem == IAPItem.special2)
        {
            returnInt = ServerVarsModel.iapRewards[7];
        }
        return returnInt;
    }

    public static string GetAdsOffString(IAPItem iIAPItem)
    {
        string returnStr = string.Empty;
        string adReadable = string.Empty;
        // First IAP is not using ads off as title
        if (iIAPItem == IAPItem.diamonds1)
        {
            adReadable = string.Empty;
        }
        else if (iIAPItem == IAPItem.diamonds2)
        {
            adReadable = "11";
        }
        else if (iIAPItem == IAPItem.diamonds3)
        {
            adReadable = "33";
        }
        else if (iIAPItem == IAPItem.diamonds4)
        {
            adReadable = "38";
        }
        else if (iIAPItem == IAPItem.diamonds5)
        {
            adReadable = "44";
        }
        else if (iIAPItem == IAPItem.diamonds6)
        {
            adReadable = "56";
        }
        else if (iIAPItem == IAPItem.special1)
        {
            adReadable = string.Empty;
        }
        else if (iIAPItem == IAPItem.special2)
        {
            adReadable = string.Empty;
        }
        returnStr = adReadable;
        return returnStr;
    }
    #endregion

    private void SaveBackupIAP(string iProductIdentifier, string iBase64EncodedTransactionReceipt)
    {
        // The backup pair is saved under the global save keys, so it survives restarts until
        // ClearBackupIAP runs.
        backupIAPIdentifier = iProductIdentifier;
        backupIAPReceipt = iBase64EncodedTransactionReceipt;
    }

    private void ClearBackupIAP()
    {
        backupIAPIdentifier = string.Empty;
        backupIAPReceipt = string.Empty;
    }

    private void VerifyBackupIAP()
    {
        // Now backupIAPIdentifier have to be called in 2 function (by the button and registration response). 
        // The result of the first one will be blocked without updating IAP state (useful when symtem takes long to respond mean while player switched back screen). 
        // Thiss system only works when Custom Server is connected (enough to achieve this goal) and game data is synced back complete
        if (Singleton<AccountModel>.instance.IsSyncedToServer() && backupIAPIdentifier.Length > 0)
        {
            VerifyIAPReceipt(backupIAPIdentifier, backupIAPReceipt);
        }
    }

    private IEnumerator SaveSoon()
    {
        // Waits half a second, then saves with false, unlike the Save(true) calls elsewhere in
        // this class.
        yield return new WaitForSeconds(0.5f);
        Singleton<SaveModel>.instance.Save(false);
    }

    private void ShowCustomizationUnlockedButtonHandler(PanelScript iPanelScript)
    {
        Singleton<NotificationModel>.instance.ShowNotification(LocalizationModel.GetLocalizedString("UNLOCKED_CUSTOMIZATIONS"), 5f);
    }

    // Identifier XXXXXXXX.diamondsXXXX
    public static IAPItem GetIAPItemFromProductIdentifier(string iIdentifier)
    {
        string bundleIdentifier = GameModel.bundleIdentifier;
        int len = bundleIdentifier.Length;
        // Len is the preceding bundle id. Start from the position after that
        string productIdentifier = iIdentifier.Substring(len + 1);
        return (IAPItem)(int)GHTool.GetEnum(typeof(IAPItem), productIdentifier);
    }

    private void VerifyReceiptHander(ServerResponse result)
    {
        if (result.IsSuccess)
        {
            // A successful response clears the backup even when the purchase is judged invalid, so
            // an invalid receipt is not retried.
            ClearBackupIAP();
            
            bool valid = result.GetBool("purchase_valid", false);
            
            if (valid)
            {
                // Result.Sender is the dictionary built by CreateIAPSenderObject for this request.
                // Its identifier is the productId, which GetIAPItemFromProductIdentifier expects.
                Dictionary<string, object> senderDict = (Dictionary<string, object>)result.Sender;
                string productIdentifier = GHTool.GetStringFromDict("identifier", senderDict);
                string encodedReceipt = GHTool.GetStringFromDict("receipt", senderDict);
                string signature = GHTool.GetStringFromDict("signature", senderDict);
                // Convert serverIAPString to IAPItem
                IAPItem iapItem = GetIAPItemFromProductIdentifier(productIdentifier);

                // There could be a case when ConsumeFinished is not called and purchase not saved, but IAPManager has already update the purchase count. Double reward would not happen here because no record is recorded
                int receivedDiamond = result.GetInt("diamond_received_server");
                // The server reports its total of server-received diamonds, and only the excess
                // over the local counter is granted. Example: server 1200, local 1000 adds 200. A
                // repeated response then adds nothing, because the local total already matches.
                if (receivedDiamond > diamondReceivedServer)
                {
                    // Show diamond amount in a popup notification. Not showing regular Add Diamond notification in order to provide better information before the card popup
                    string congratsStr = string.Format(LocalizationModel.GetLocalizedString("IAP_APPROVED_MSG"), IAPModel.GetIAPAmount(iapItem));
                    Singleton<NotificationModel>.instance.ShowNotification(congratsStr, 5f);
                    AddDiamondsWithAnimation(receivedDiamond - diamondReceivedServer, DiamondTransactionType.Server);
                }
                Singleton<TechModel>.instance.RewardIAPTechCard(result);

                iapPurchaseCount++;
                // Saves right after the purchase count changes, so the granted reward and count
                // persist even if the app closes soon after.
                Singleton<SaveModel>.instance.Save(true);

                Singleton<AnalyticsModel>.instance.LogIAP(iapItem, encodedReceipt, signature, lastIAPConvertType, lastConvertNote);

                Singleton<AdsModel>.instance.LogFiksuIAPPurchased(GetDefaultIAPPriceInUSD(iapItem));
            }
        }
        else
        {
            // After a failed response, the backup receipt is retried at most once per 15 s.
            // backUpIAPChecked blocks further retries until SetAbleToCheckBackUpIAPAgainSoon
            // resets it.
            if (!backUpIAPChecked)
            {
                backUpIAPChecked = true;
                VerifyBackupIAP();
                StartCoroutine(SetAbleToCheckBackUpIAPAgainSoon());
            }
        }
    }

    IEnumerator SetAbleToCheckBackUpIAPAgainSoon()
    {
        yield return new WaitForSeconds(15f);
        backUpIAPChecked = false;
    }

    private Dictionary<string, object> CreateIAPSenderObject(string iIdentifier, string iReceipt, string iSignature)
    {
        // The keys here must match the ones VerifyReceiptHander reads back from result.Sender.
        Dictionary<string, object> returnDict = new Dictionary<string, object>();
        returnDict["identifier"] = iIdentifier;
        returnDict["receipt"] = iReceipt;
        returnDict["signature"] = iSignature;
        return returnDict;
    }

    private void VerifyIAPReceipt(string iData, string iSignature)
    {
        // Save receipt first, only verify and clear when server validates receipt, so user can just reopen the game to retry
        SaveBackupIAP(iData, iSignature);
        // Saved with Save(true) before any parsing or network call, so the pending receipt is on
        // disk if the app closes mid-verification.
        Singleton<SaveModel>.instance.Save(true);

        // Expects purchase data JSON with orderId and productId fields. A missing field or
        // non-object data throws here, after the backup is already saved.
        Dictionary<string, object> json = Json.Deserialize(iData) as Dictionary<string, object>;
        string orderId = json["orderId"].ToString();
        string productId = json["productId"].ToString();
        
        // Note: we don't do anything here if the consumption fails
        GoogleIAB.consumeProduct(productId);
        
        if (!GameModel.isAmazonAppStore)
        {
            ServerAPI.VerifyReceiptAndroid(orderId, productId, Singleton<AccountModel>.instance.adID,
                                       iData, VerifyReceiptHander, CreateIAPSenderObject(productId, iData, iSignature));
        }
        else
        {
            ServerAPI.VerifyReceiptAmazon(orderId, productId, Singleton<AccountModel>.instance.adID,
                                               iData, VerifyReceiptHander, CreateIAPSenderObject(productId, iData, iSignature));
        }
    }

    public void TestAndroidIAP()
    {
        // Sample purchase data and signature, sent through the same server verification and
        // handler as a real purchase. It does not save a backup or consume a product.
        string test = "{\"orderId\":\"GPA.0000-0000-0000-00000\",\"packageName\":\"com.gartatro.beattheboss4\",\"productId\":\"com.gartatro.beattheboss4.diamonds1\",\"purchaseTime\":1443633548585,\"purchaseState\":0,\"purchaseToken\":\"PURCHASE_TOKEN_PLACEHOLDER\"}";
        string test2 = "RECEIPT_SIGNATURE_PLACEHOLDER";

        Dictionary<string, object> json = Json.Deserialize(test) as Dictionary<string, object>;
        string orderId = json["orderId"].ToString();
        string productId = json["productId"].ToString();

        ServerAPI.VerifyReceiptAndroid(orderId, productId, Singleton<AccountModel>.instance.adID,
                                  test, VerifyReceiptHander, CreateIAPSenderObject(productId, test, test2));
    }

    #region GoogleIAB Event === Start ===
    void billingSupportedEvent()
    {
        Debug.Log("GH:billingSupportedEvent");
        // Queries every known product identifier so prices and owned purchases arrive in
        // queryInventorySucceededEvent. The plugin's own signature check is turned off, which
        // leaves verification to the server in VerifyIAPReceipt.
        GoogleIAB.queryInventory(allIAPProductIdentifiers);
        GoogleIAB.setAutoVerifySignatures(false);
    }

    void billingNotSupportedEvent(string error)
    {
        Debug.Log("GH:billingNotSupportedEvent: " + error);
    }

    void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> allProducts)
    {
        if (GameModel.isTestMode)
        {
            Debug.Log("GH:queryInventorySucceededEvent. Purchases:" + Json.Serialize(purchases) + "\nProducts:" + Json.Serialize(allProducts));
        }

        // Either list being null aborts the update, so iAPModelInitialized stays false until a
        // later query succeeds.
        if (allProducts == null || purchases == null)
        {
            return;
        }

        // Create a new iap dictionary
        for (int i = 0; i < allProducts.Count; i++)
        {
            // Each store product is matched to an IAPItem by comparing full identifiers. Products
            // with no matching item are ignored.
            for (int a = 0; a < GHConst.IAP_TYPE_COUNT; a++)
            {
                if (allProducts[i].productId == GetIAPIdentifier((IAPItem)a))
                {
                    allIAPProducts[(IAPItem)a] = new IAPProduct(allProducts[i]);
                    if (GameModel.isTestMode)
                    {
                        Debug.Log(allIAPProducts[(IAPItem)a].ToString());
                    }
                    break;
                }
            }
        }

        List<string> allPIDs = new List<string>();
        for (int i = 0; i < purchases.Count; i++)
        {
            allPIDs.Add(purchases[i].productId);
        }
        // Every owned purchase reported by the store is consumed here, without server verification
        // in this method, so those products can be bought again.
        GoogleIAB.consumeProducts(allPIDs.ToArray());
        
        IAPProductInitializaedHandler();
    }

    void queryInventoryFailedEvent(string error)
    {
        Debug.Log("GH:queryInventoryFailedEvent: " + error);
    }

    void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
        Debug.Log("GH:purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature);
        // The single Google path into server verification. The purchase data and signature are
        // saved as the backup inside VerifyIAPReceipt.
        VerifyIAPReceipt(purchaseData, signature);
    }

    void purchaseSucceededEvent(GooglePurchase purchase)
    {
        Debug.Log("GH:purchaseSucceededEvent: " + purchase);
    }

    void purchaseFailedEvent(string error, int code)
    {
        Debug.Log("GH:purchaseFailedEvent: " + error);
    }

    void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        Debug.Log("GH:=========consumePurchaseSucceededEvent: " + purchase);
    }

    void consumePurchaseFailedEvent(string error)
    {
        Debug.Log("GH:=========consumePurchaseFailedEvent: " + error);
    }
    #endregion
    // GoogleIAB Event === End ===

    // AMAZON  I A P 
    void VerifyAmazonIAP(PurchaseResponse receipt)
    {
        Debug.Log("Verifying Amazon IAP Receipt...");
        ServerAPI.VerifyReceiptAmazon();
    }

    // User data
    void AmazonGetUserDataResponseHandler(GetUserDataResponse response)
    {
        // Overwrites any id set earlier by onGetUserIdResponseEventAmazon. The last response to
        // arrive wins.
        amzUserIdentity = response.AmazonUserData.UserId;
        Debug.Log("Amazon user: " + response.AmazonUserData.UserId + ", status: " + response.Status);
    }

    // IAPs cached - check to see which are available to purchase on this platform
    void AmazonGetProductDataHandler(GetProductDataResponse response)
    {
        foreach (KeyValuePair<string, ProductData> kv in response.ProductDataMap)
        {
            Debug.Log("Sku available: " + kv.Key + ", price: " + kv.Value.Price);
            amazonIAPAvailable.Add(kv.Key);
        }
        Debug.Log("Amazon get product data success? " + response.Status);
    }

    void AmazonPurchaseResponseHandler(PurchaseResponse response)
    {
        Debug.Log("Amazon purchase successful: " + response.Status);
        // Only a status equal to "SUCCESSFUL" goes on to verification. Every other status is only
        // logged.
        if (response.Status.Equals("SUCCESSFUL"))
        {
            VerifyAmazonIAP(response);
        }
    }

    void onSdkAvailableEventAmazon(bool available)
    {
        Debug.Log("Amazon debug mode: " + available);
    }

    void onGetUserIdResponseEventAmazon(string userId)
    {
        Debug.Log("Amazon get user id: " + userId);
        amzUserIdentity = userId;
    }

    // get all the IAP content and current user/device settings to see if this device can buy
    IEnumerator AmazonIAPInit()
    {
        // A 1 s wait before requesting product and user data from Amazon.
        yield return new WaitForSeconds(1.0f);//WaitForBillingSystem

        List<string> allSkus = new List<string>();

        // Amazon requires all SKUs to be initialized at once
        FieldInfo[] iapInfo = typeof(IAPItem).GetFields(BindingFlags.Static | BindingFlags.Public);
        foreach (FieldInfo fi in iapInfo)
        {
            string iapName = GameModel.bundleIdentifier + "." + fi.Name;
            Debug.Log("Checking for " + iapName);
            allSkus.Add(iapName);
        }
        SkusInput skus = new SkusInput();
        skus.Skus = allSkus; 
        AmazonIapV2Impl.Instance.GetProductData(skus);
        Debug.Log("GH: Getting all Amazon SKU and user information...");
        // User data is requested after product data. Both answers arrive through the listeners
        // added in AddDelegates.
        AmazonIapV2Impl.Instance.GetUserData();
    }
}
