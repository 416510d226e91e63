/*
 * Keeps the catalogue of tech cards read from the TechInfo doc, the player's owned copies and the
 * totals derived from them. Awake builds the catalogue first, and every later step looks cards up
 * in it, including loading a save. Cards arrive through GetNewTechCard from server purchase
 * responses, IAP rewards, a full server sync or the test helpers. Each copy upgrades the card's
 * TechInfo, updates the set, golden and total counts, and fires TechCardChangedDelegate. Only
 * owned copies and the prestige count are saved. New cards can be queued for an animation that
 * ShowNewCardsAnimation plays later.
 */
using MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;

public class TechModel : Singleton<TechModel>, ISavableGlobal
{
    /// <summary>
    /// Catalogue keyed by card ID, filled once in Awake from the doc. Per-card owned state lives in
    /// these TechInfo objects and changes through SetLevelFromSave, Upgrade and Remove.
    /// </summary>
    private Dictionary<int, TechInfo> allTechCardInfos;

    /// <summary>
    /// Card ID to the number of copies owned. Each copy calls Upgrade once, so this count also
    /// tracks the card's upgrades. Saved as is.
    /// </summary>
    public Dictionary<int, int> allOwnedTechCards;

    // set ID to the number of tech cards within that set that the player owns
    public Dictionary<int, int> setCounts;

    public GameObject techCardAnimationParent;

    public GameObject techCardAnimationPrefab;

    /// <summary>
    /// Handle returned by ScreenBlocker.Add when a pack purchase starts, kept so the server
    /// callback can remove that same blocker.
    /// </summary>
    private int screenBlockerInt;

    #region properties
    /// <summary>
    /// IDs queued by AddToNewCardAnimation and cleared by ShowNewCardsAnimation; duplicates are
    /// kept.
    /// </summary>
    private List<int> techCardsToShow = new List<int>();

    /// <summary>
    /// Sum of all copies owned, not of distinct cards; compared with the server's totals to detect
    /// a mismatch.
    /// </summary>
    public int techCardReceivedCount { get; private set; }

    /// <summary>
    /// Index of the next threshold in ServerVarsModel.prestigeTechCardList. It is set only from the
    /// save or the server, never when net-worth cards are handed out here.
    /// </summary>
    public int prestigeTechCardCount { get; private set; }

    /// <summary>
    /// Distinct golden cards owned, counted once per card whatever its number of copies.
    /// </summary>
    public int goldenTechCardReceivedCount { get; private set; }

    /// <summary>
    /// Number of golden rows found in the doc during InitTechCardInfo.
    /// </summary>
    public int totalGoldenTechCardCount { get; private set; }

    // when you receive new tech card, GetNewTechCard() is called
    public System.Action<TechInfo> TechCardChangedDelegate;

    /// <summary>
    /// Card IDs in doc row order. A repeated ID in the doc appears here twice, while the dictionary
    /// keeps only the last row.
    /// </summary>
    public List<int> allTechCardsOrdered { get; private set; }
    #endregion

    #region Unity lifecycle
    /// <summary>
    /// Building the catalogue here, before Start, lets LoadSaveDictGlobal and all lookups find
    /// every card.
    /// </summary>
    void Awake()
    {
        InitTechCardInfo();
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    #endregion

    #region ISavableGlobal implementation

    /// <summary>
    /// Set, golden and total counts are not written, because LoadSaveDictGlobal derives them again
    /// from the owned copies.
    /// </summary>
    public SaveDict GetSaveDictGlobal()
    {
        SaveDict saveDict = new SaveDict();
        saveDict.Add("allOwnedTechCards", allOwnedTechCards);
        saveDict.Add("prestigeTechCardCount", prestigeTechCardCount);
        return saveDict;
    }

    /// <summary>
    /// Needs the catalogue built in Awake. Saved IDs missing from the catalogue are logged and left
    /// out of the counts, but they stay in allOwnedTechCards.
    /// </summary>
    public void LoadSaveDictGlobal(SaveDict saveDict)
    {
        techCardReceivedCount = 0;
        allOwnedTechCards = saveDict.GetValueOrEmpty<Dictionary<int, int>>("allOwnedTechCards");
        setCounts = new Dictionary<int, int>();
        goldenTechCardReceivedCount = 0;
        // find all tech cards received
        foreach (int id in allOwnedTechCards.Keys)
        {
            if (allTechCardInfos.ContainsKey(id))
            {
                // count number of cards in the set
                int setID = allTechCardInfos[id].setID;
                // Set IDs of 0 or below are not counted in setCounts.
                if (setID > 0)
                {
                    if (setCounts.ContainsKey(setID))
                    {
                        setCounts[setID]++;
                    }
                    else
                    {
                        setCounts[setID] = 1;
                    }
                }


                // make the tech cards
                allTechCardInfos[id].SetLevelFromSave(allOwnedTechCards[id]);
                // Adds the number of copies, not 1, so an entry of 3 adds 3 to the total.
                techCardReceivedCount += allOwnedTechCards[id];
                // An entry holding 0 copies stays in the dictionary but is not counted as golden.
                if (allTechCardInfos[id].isGolden && allOwnedTechCards[id] > 0)
                {
                    goldenTechCardReceivedCount++;
                }
            }
            else
            {
                // tech card keys should never be anything too big or small
                Debug.LogError("Save file found wrong tech card key:" + id);
            }
        }
        // A missing key gives 0, so net-worth cards start again from the first threshold.
        prestigeTechCardCount = saveDict.GetValueOrDefault<int>("prestigeTechCardCount", 0);
    }
    #endregion

    /// <summary>
    /// Reads each doc row whose TechID parses and skips the rest. IsLeader and IsGolden are true
    /// only for the exact string "1".
    /// </summary>
    private void InitTechCardInfo()
    {
        allTechCardInfos = new Dictionary<int, TechInfo>();
        allTechCardsOrdered = new List<int>();
        InfoDoc infoDoc = InfoDocs.GetInfoDoc("TechInfo");
        for (int i = 0; i < infoDoc.GetRowCount(); i++)
        {
            int id = 0;
            if (infoDoc.TryGetCell(i, "TechID", out id, false))
            {
                // get other parameters
                bool isLeader = false;
                if (infoDoc.GetCellString(i, "IsLeader") == "1")
                {
                    isLeader = true;
                }
                bool isGolden = false;
                if (infoDoc.GetCellString(i, "IsGolden") == "1")
                {
                    isGolden = true;
                    totalGoldenTechCardCount++;
                }
                int setID;
                infoDoc.TryGetCell(i, "Set", out setID, false);

                // get all bonuses
                List<BonusType> allBonusTypes = new List<BonusType>();
                List<ObscuredFloat> allBonusAmounts = new List<ObscuredFloat>(); ;
                int bonusCount = 0;
                // Reads up to three bonus column pairs and stops at the first empty BonusType.
                // With BonusType1 and BonusType3 filled but BonusType2 empty, only one bonus is
                // kept and bonusCount is 1.
                for (int j = 1; j <= 3; j++)
                {
                    string iBonusType = infoDoc.GetCellString(i, "BonusType" + j);
                    if (iBonusType.Length > 0)
                    {
                        bonusCount++;
                        // get type
                        BonusType bonusType;
                        infoDoc.TryGetCell(i, "BonusType" + j, out bonusType, false);
                        allBonusTypes.Add(bonusType);
                        // get amount
                        float bonusAmount;
                        infoDoc.TryGetCell(i, "Amount" + j, out bonusAmount, false);
                        allBonusAmounts.Add(bonusAmount);
                    }
                    else
                    {
                        break;
                    }
                }

                // init bonus
                TechInfo iInfo = new TechInfo();
                // bonusCount always equals the length of both arrays passed here.
                iInfo.InitTechInfo(id, allBonusTypes.ToArray(), allBonusAmounts.ToArray(), isLeader, isGolden, setID, bonusCount);

                // add info to dictionary
                allTechCardInfos[id] = iInfo;

                // add info to ordered list
                allTechCardsOrdered.Add(id);
            }
        }
    }

    public void SetPrestigeTechCardCountByServer(int newCount)
    {
        prestigeTechCardCount = newCount;
    }

    /// <summary>
    /// Counts consecutive thresholds met from prestigeTechCardCount on and returns one random
    /// non-golden ID per threshold; it neither grants the cards nor advances the index. Example:
    /// index 2, list [10, 100, 1000, 10000], net worth 5000: 1000 is met, 10000 is not, so one ID
    /// is returned.
    /// </summary>
    public List<int> GetNewTechCardByNetworth(double iNetWorth)
    {
        List<int> numCards = new List<int>();
        int numCardsPlayerShouldHave = 0;
        // find which net worth makes player deserved tech card
        for (int i = prestigeTechCardCount; i < ServerVarsModel.prestigeTechCardList.Count; i++)
        {
            if (iNetWorth >= ServerVarsModel.prestigeTechCardList[i])
            {
                numCardsPlayerShouldHave++;
            }
            else
            {
                // The first threshold not met ends the count, even if a later one would be met.
                break;
            }
        }
        for (int i = 0; i < numCardsPlayerShouldHave; i++)
        {
            numCards.Add(GetRandomNonGoldenTechCard());
        }

        return numCards;
    }

    /// <summary>
    /// Diamonds are spent locally before the request. The save is then written, the request is
    /// sent, and the screen stays blocked until BuyTechCardPackCallBack runs. If the spend check
    /// fails, nothing else happens.
    /// </summary>
    public void BuyTechCardPack()
    {
        bool isSuccess = Singleton<IAPModel>.instance.CheckEnoughDiamondThenSpend(ServerVarsModel.techPackDiamondCost, DiamondTransactionType.Server, true);
        if (isSuccess)
        {
            Singleton<SaveModel>.instance.Save(true);
            ServerAPI.BuyTechCards(BuyTechCardPackCallBack);
            screenBlockerInt = ScreenBlocker.Add(0f, true);
        }

    }

    /// <summary>
    /// Grants any purchased cards with animation and opens the panel. It then requests a full card
    /// sync if the server's total differs from techCardReceivedCount after the grant.
    /// </summary>
    public void RewardIAPTechCard(ServerResponse result)
    {
        List<int> newCardsIDs = result.GetIntList("purchased_tech_cards");
        if (newCardsIDs.Count > 0)
        {
            GetNewTechCard(newCardsIDs, true);
            Singleton<PanelModel>.instance.CreateNewTechnologyPanel();
        }
        int serverTechCardCount = result.GetInt("tech_cards_count");
        if (serverTechCardCount != techCardReceivedCount)
        {
            if (GameModel.isTestMode)
            {
                Debug.LogError("server tech card sum" + serverTechCardCount + " does not match with client tech card sum:" + techCardReceivedCount + ". Syncing tech cards...");
            }
            Singleton<TechModel>.instance.SyncServerTechCards();
        }
    }

    // callback for all server response's tech related stuff
    private void BuyTechCardPackCallBack(ServerResponse result)
    {
        // Unblocks the screen whether or not the request succeeded.
        ScreenBlocker.Remove(screenBlockerInt);
        if (result.IsSuccess)
        {
            bool needToSyncPlayer = false;
            // reset server side diamond spent
            int iDiamondSpentServer = result.GetInt("diamond_spent_server");
            Singleton<IAPModel>.instance.SetDiamondSpentServer(iDiamondSpentServer);

            // check for new tech cards
            List<int> newCardsIDs = result.GetIntList("purchased_tech_cards");
            if (newCardsIDs.Count > 0)
            {
                GetNewTechCard(newCardsIDs, true);
                Singleton<PanelModel>.instance.CreateNewTechnologyPanel();
            }
            else
            {
                // A successful response that lists no cards counts as a discrepancy.
                needToSyncPlayer = true;
            }

            // check diamond
            float serverDiamond = result.GetInt("diamonds");
            if (serverDiamond != Singleton<IAPModel>.instance.diamonds)
            {
                if (GameModel.isTestMode)
                {
                    Debug.LogError("server diamond" + serverDiamond + " does not match with client diamond:" + Singleton<IAPModel>.instance.diamonds);
                }
                needToSyncPlayer = true;
            }

            // check tech card total
            int serverTechCardCount = result.GetInt("all_tech_cards");
            // Compared after the new cards are added, so the server total must already include
            // them.
            if (serverTechCardCount != techCardReceivedCount)
            {
                if (GameModel.isTestMode)
                {
                    Debug.LogError("server tech card sum" + serverTechCardCount + " does not match with client tech card sum:" + techCardReceivedCount + ". Syncing tech cards...");
                }
                Singleton<TechModel>.instance.SyncServerTechCards();
            }
            // sync only when all other discrepancies are found
            if (needToSyncPlayer)
            {
                Singleton<AccountModel>.instance.SyncPlayer(true);
            }
        }
        else
        {
            // failed, refund the diamonds
            Singleton<IAPModel>.instance.RefundDiamondSpentServer(ServerVarsModel.techPackDiamondCost);
            // On failure the pack cost is refunded and the player resynced; no cards are granted.
            Singleton<AccountModel>.instance.SyncPlayer(true);
        }
    }

    /// <summary>
    /// The int Random.Range excludes its maximum, so IDs 1 to 99 are drawn until one is not golden.
    /// An ID in that range that is missing from the catalogue makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    private int GetRandomNonGoldenTechCard()
    {
        int result = 0;
        while (true)
        {
            result = Random.Range(1, 100);
            if (!allTechCardInfos[result].isGolden)
            {
                break;
            }
        }
        return result;
    }

    public void TESTGetNewRandomTechCard(int overrideNumber = -1)
    {
        Debug.LogError("TESTGetNewRandomTechCard");

        // Without an override, picks 1 to the catalogue size, since the int Random.Range excludes
        // its maximum.
        int iTechCardID = overrideNumber >= 0 ? overrideNumber : Random.Range(1, allTechCardInfos.Count + 1);
        List<int> ids = new List<int>();
        ids.Add(iTechCardID);
        GetNewTechCard(ids, true);
    }

    public void TESTGetNewRandomTechCard2(int overrideNumber = -1)
    {
        // Without an override, picks an ID from 76 to 100.
        int iTechCardID = overrideNumber >= 0 ? overrideNumber : Random.Range(76, 101);
        List<int> ids = new List<int>();
        ids.Add(iTechCardID);
        GetNewTechCard(ids, true);
    }

    // get tech info based on ID
    public TechInfo GetTechInfo(int iTechID)
    {
        // Returns null for an unknown ID, so callers must check.
        if (allTechCardInfos.ContainsKey(iTechID))
        {
            return allTechCardInfos[iTechID];
        }
        return null;
    }

    // show new tech cards received animation
    public void ShowNewCardsAnimation()
    {
        if (techCardsToShow.Count <= 0)
        {
            return;
        }
        // Clears the Techs tab badge that AddToNewCardAnimation raised by one per queued card.
        Singleton<HUD>.instance.menuBar.SetNotificationCount(Tab.Techs, 0);
        if (techCardAnimationPrefab != null)
        {
            GameObject newTechCardAnimationGO = Instantiate(techCardAnimationPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            // Assigning transform.parent keeps the world position, unlike the SetParent(...,
            // false) call in ShowCardInfo.
            newTechCardAnimationGO.transform.parent = techCardAnimationParent.transform;
            TechCardAnimationScript newTechCardAnimation = newTechCardAnimationGO.GetComponent<TechCardAnimationScript>();
            newTechCardAnimation.Init(techCardsToShow.ToArray(), true);

        }
        // Also runs when no prefab is assigned, in which case queued cards are dropped without
        // being shown.
        techCardsToShow.Clear();
    }

    // show new tech cards received animation
    public void ShowCardInfo(int id)
    {
        // Shows a single card. It parents to the panel root and keeps the local transform values,
        // then calls Init with false, where the queued animation passes true.
        GameObject newTechCardAnimationGO = Instantiate(techCardAnimationPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        newTechCardAnimationGO.transform.SetParent(Singleton<PanelModel>.instance.panelRoot, false);
        TechCardAnimationScript newTechCardAnimation = newTechCardAnimationGO.GetComponent<TechCardAnimationScript>();
        newTechCardAnimation.Init(id, false);
    }

    /// <summary>
    /// Queues every ID, duplicates and unknown IDs included, and raises the Techs badge by one for
    /// each.
    /// </summary>
    public void AddToNewCardAnimation(List<int> techCardID)
    {
        for (int i = 0; i < techCardID.Count; i++)
        {
            techCardsToShow.Add(techCardID[i]);
            Singleton<HUD>.instance.IncreaseTabNotificationCount(Tab.Techs, 1);
        }
    }

    /// <summary>
    /// SECTION:
    /// Server code
    /// </summary>
    public void SyncServerTechCards()
    {
        // On success the response replaces all local cards; on failure they stay unchanged.
        ServerAPI.SyncTechCards(SyncServerTechCardsCallBack);
    }

    private void SyncServerTechCardsCallBack(ServerResponse result)
    {
        if (result.IsSuccess)
        {
            SetTechCardToBeServerResponse(result);
        }
    }

    /// <summary>
    /// Clears every owned card, then replays each server card level-many times through
    /// GetNewTechCard. Example: id 5 at level 3 gives three calls, ending with 3 copies and 3 added
    /// to the total. Each call upgrades, refreshes achievements and fires the delegate, and no
    /// animation is queued.
    /// </summary>
    public void SetTechCardToBeServerResponse(ServerResponse result)
    {
        if (result.IsSuccess)
        {
            // remove all tech cards
            RemoveAllTechCards();
            // receive all tech cards
            List<object> serverTechCards = result.GetList("tech_cards");
            for (int i = 0; i < serverTechCards.Count; i++)
            {
                Dictionary<string, object> iTechCard = serverTechCards[i] as Dictionary<string, object>;
                int iTechID = GHTool.GetIntFromDict("id", iTechCard);
                int iTechLevel = GHTool.GetIntFromDict("level", iTechCard);
                // add multiple
                for (int j = 0; j < iTechLevel; j++)
                {
                    GetNewTechCard(iTechID);
                }
            }
        }

    }

    #region Public functions
    // UI will be updated automatically due to call back
    public void GetNewTechCard(List<int> techCardIDs, bool needToShowAnimation = false)
    {
        GHTool.LogInTestMode("GetNewTechCard techCardIDs:" + Json.Serialize(techCardIDs));
        for (int i = 0; i < techCardIDs.Count; i++)
        {
            GetNewTechCard(techCardIDs[i]);
        }

        // Queued only after all cards are added, and with the full list, including IDs rejected as
        // unknown.
        if (needToShowAnimation)
        {
            AddToNewCardAnimation(techCardIDs);
        }
    }

    #endregion

    /// <summary>
    /// Unknown IDs are logged and ignored. The first copy adds the card to its set count and, if
    /// golden, to the golden count; later copies only raise the copy count. Every copy upgrades the
    /// TechInfo once and adds 1 to the total.
    /// </summary>
    private void GetNewTechCard(int iTechCardID)
    {
        if (!allTechCardInfos.ContainsKey(iTechCardID))
        {
            Debug.LogError("Trying to add non-existent tech card " + iTechCardID + ".");
            return;
        }

        if (allOwnedTechCards.ContainsKey(iTechCardID))
        {
            allOwnedTechCards[iTechCardID] = allOwnedTechCards[iTechCardID] + 1;
        }
        else
        {
            // count number of cards in the set
            int setID = allTechCardInfos[iTechCardID].setID;
            if (setID > 0)
            {
                if (setCounts.ContainsKey(setID))
                {
                    setCounts[setID]++;
                }
                else
                {
                    setCounts[setID] = 1;
                }
            }
            allOwnedTechCards[iTechCardID] = 1;
            if (allTechCardInfos[iTechCardID].isGolden)
            {
                goldenTechCardReceivedCount++;
            }
        }

        allTechCardInfos[iTechCardID].Upgrade();
        techCardReceivedCount++;

        Singleton<AchievementModel>.instance.RefreshAchievement(AchievementType.TechCards);
        if (TechCardChangedDelegate != null)
        {
            TechCardChangedDelegate(allTechCardInfos[iTechCardID]);
        }
    }

    /// <summary>
    /// Goes through RemoveTechCard for each ID, so each card's TechInfo is reset and the delegate
    /// fires once per card.
    /// </summary>
    public void RemoveAllTechCards()
    {
        // make temp list to avoid changing iterator
        List<int> tempList = new List<int>();
        foreach (int id in allOwnedTechCards.Keys)
        {
            tempList.Add(id);
        }

        for (int i = 0; i < tempList.Count; i++)
        {
            RemoveTechCard(tempList[i]);
        }
    }

    /// <summary>
    /// Removes all copies at once and subtracts the owned count from the total. The set count is
    /// decremented only if that set already has an entry. The golden count drops for a golden card
    /// that had copies.
    /// </summary>
    private void RemoveTechCard(int iTechCardID)
    {
        if (!allTechCardInfos.ContainsKey(iTechCardID))
        {
            Debug.LogError("Trying to remove non-existent tech card " + iTechCardID + ".");
            return;
        }

        if (allOwnedTechCards.ContainsKey(iTechCardID))
        {
            int ownedCount = allOwnedTechCards[iTechCardID];
            allOwnedTechCards.Remove(iTechCardID);
            allTechCardInfos[iTechCardID].Remove();
            int setID = allTechCardInfos[iTechCardID].setID;
            if (setCounts.ContainsKey(setID))
            {
                setCounts[setID]--;
            }
            techCardReceivedCount -= ownedCount;
            if (allTechCardInfos[iTechCardID].isGolden && ownedCount > 0)
            {
                goldenTechCardReceivedCount--;
            }
            if (TechCardChangedDelegate != null)
            {
                TechCardChangedDelegate(allTechCardInfos[iTechCardID]);
            }
        }

    }

    public void TestPrintSetCounts()
    {
        Debug.LogError("set counts:" + Json.Serialize(setCounts));
    }

    /// <summary>
    /// Returns 0 for a set with no owned cards.
    /// </summary>
    public int GetSetCount(int setID)
    {
        int result = 0;
        if (setCounts.ContainsKey(setID))
        {
            result = setCounts[setID];
        }
        return result;
    }

}
