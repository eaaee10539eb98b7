/*
 * Lists the guild's buildings as cards grouped into type tabs, and handles donating to a building
 * or using it. OnOpen starts two coroutines: ListGuildBuild, which refreshes the building data,
 * fills the pooled cards, builds the tabs and shows the current tab, and PlayBuildingInfo, which
 * rotates the info label shown on each card. Donations go through HelpGuildBuild and direct use
 * goes through UseGuildBuild. Both call the server and then run ListGuildBuild again to redraw.
 * Rewards from using a building are queued in useGuildBuildResults and shown one at a time by
 * FixedUpdate.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

public class KnightsBuildPage : UIFramePage
{
    public GameObject knightsBuildingPrefab;
    public UIScrollView TheScroll;
    public UIGrid itemGrid;
    public HelpGuildBuildPage helpGuildBuildPage;

    private GameObject activeObejct;
    public List<UIButton> tabButtons;
    public List<UILabel> tabLabels;
    public UIGrid tabGrid;

    public GetItemPanel getItemPanel;
    public GameObject getItemPanelControll;

    /// <summary>
    /// Queue of rewards from the last UseGuildBuild call, drained from the front by FixedUpdate.
    /// </summary>
    private List<UseGuildBuildResult> useGuildBuildResults = new List<UseGuildBuildResult>();

    /// <summary>
    /// Pooled cards. Entries past the current building count are cleared, and ShowBuilding then
    /// hides them.
    /// </summary>
    private List<KnightsBuildingCard> buildingCardList = new List<KnightsBuildingCard>();

    /// <summary>
    /// -1 means no tab has been shown since the page opened, which makes ListGuildBuild select the
    /// first tab.
    /// </summary>
    private int currentType = -1;

    /// <summary>
    /// Index of the info label currently shown on each card.
    /// </summary>
    private int infoIndex = 0;
    private bool isPlayBuildingInfo = true;
    private float playBuildingInfoTime;

    /// <summary>
    /// Building id and level recorded after a successful donation, and -1 otherwise. ListGuildBuild
    /// compares them with the refreshed data to choose its message.
    /// </summary>
    private int helpingBuildID = -1;
    private int helpingBuildLevel = -1;

    public override void OnOpen(string[] param)
    {
        BaseLobbyMode.instance.TriggerTutorial("Tut/knights_architecture");

        helpingBuildID = -1;
        helpingBuildLevel = -1;

        infoIndex = 0;
        currentType = -1;
        isPlayBuildingInfo = true;
        // The setting is in milliseconds, so for example 2500 becomes a 2.5 second wait between
        // label changes.
        playBuildingInfoTime = ClientData.GetGuildSetting().PlayBuildingInfoTime / 1000.0f;

        this.StopCoroutine("ListGuildBuild");
        this.StartCoroutine(ListGuildBuild());
        this.StopCoroutine("PlayBuildingInfo");
        this.StartCoroutine(PlayBuildingInfo());

        base.OnOpen(param);
    }

    public override void OnClose()
    {
        foreach (KnightsBuildingCard bc in buildingCardList)
            bc.gameObject.SetActive(false);

        base.OnClose();
    }

    private IEnumerator ListGuildBuild()
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("guildID", ClientData.instance.UserData.KnightsGuild.guildID);

        ServerResponseObject SRO = new ServerResponseObject();
        // Refreshes ClientData's guild building list before the cards are rebuilt from it.
        yield return StartCoroutine(ClientData.instance.UserData.UpdateGuildBuild(false));
        {
            if (ClientData.instance.UserData.GuildBuildings != null)
            {
                List<int> typeList = new List<int>();
                // Type 0 stands for the tab that shows every building, so after sorting it is
                // always the first tab.
                typeList.Add(0);

                int loadedItems = 0;
                foreach (KnightsGuildBuilding building in ClientData.instance.UserData.GuildBuildings)
                {
                    GameObject go = null;

                    if (loadedItems >= buildingCardList.Count)
                    {
                        go = Instantiate(knightsBuildingPrefab) as GameObject;
                        go.transform.parent = itemGrid.transform;
                        go.transform.localScale = Vector3.one;

                        buildingCardList.Add(go.GetComponent<KnightsBuildingCard>());
                    }

                    int buildingType = ClientData.GetGuildBuilding(building.id).type;
                    // All types above 49 fall into one group, 50. For example, types 10, 20, 55
                    // and 60 give the tab list 0, 10, 20, 50.
                    buildingType = buildingType > 49 ? 50 : buildingType;
                    if (typeList.Contains(buildingType) == false)
                        typeList.Add(buildingType);

                    buildingCardList[loadedItems].Setup(building);
                    ++loadedItems;
                }

                // Pooled cards with no building this time are cleared, and ShowBuilding then hides
                // them.
                for (int i = loadedItems; i < buildingCardList.Count; ++i)
                    buildingCardList[i].Clear();

                typeList.Sort();

                // Tab i shows type typeList[i] and is named with that type zero-padded, for
                // example "050". Tab 0 keeps its own name and label, and tabs past the list are
                // hidden. This needs at least as many tab buttons as types.
                for (int i = 1; i < typeList.Count; ++i)
                {
                    tabButtons[i].gameObject.SetActive(true);
                    tabButtons[i].name = typeList[i].ToString("D3");
                    tabLabels[i].text  = Caption.Get("GuildBuildingType" + typeList[i].ToString());
                }
                for (int i = typeList.Count; i < tabButtons.Count; ++i)
                    tabButtons[i].gameObject.SetActive(false);

                tabGrid.repositionNow = true;
                tabGrid.Reposition();

                // On the first load, the first tab's click handlers run as if it were pressed.
                // Later loads redraw the tab already chosen.
                if (currentType == -1)
                    EventDelegate.Execute(tabButtons[0].onClick);
                else
                    ShowBuilding(currentType);
            }
        }

        if (helpingBuildID > -1)
        {
            KnightsGuildBuilding helpingBuilding = ClientData.instance.UserData.GuildBuildings.Find((KnightsGuildBuilding building) => { return building.building_id == helpingBuildID; });

            // A level higher than the recorded one means the donation finished the upgrade, and
            // the level-up message names the building. An equal level gives the plain success
            // message, and a lower one is only logged.
            if (helpingBuilding.lv > helpingBuildLevel)
            {
                string buildingName = Caption.Get(ClientData.GetGuildBuilding(helpingBuilding.id).name);
                BaseLobbyMode.instance.OpenMsg(Caption.Get("donate"), string.Format(Caption.Get("KnightsBuildingLevelUpMsg"), buildingName), null);
            }
            else if (helpingBuilding.lv == helpingBuildLevel)
                BaseLobbyMode.instance.OpenMsg(Caption.Get("donate"), Caption.Get("HelpGuildBuildSuccessMsg"), null);
            else
                Debug.LogWarning("BuildingID:" + helpingBuildID + " level Error. Origin:" + helpingBuildLevel + " Now:" + helpingBuilding.lv);

            // Reset so the message is shown once and not on later reloads.
            helpingBuildID = -1;
            helpingBuildLevel = -1;
        }

        BaseLobbyMode.instance.CloseConnectingPage();
    }

    /// <summary>
    /// If the card cannot take donations, its condition is shown instead. Buildings of type 10 are
    /// used at once through UseGuildBuild, and all others open the donation page for that building.
    /// </summary>
    public void OpenHelpGuildBuildPage(KnightsBuildingCard bc)
    {
        if (helpGuildBuildPage != null)
        {
            // Check Condition
            if (!bc.canDonate)
            {
                ButtonSFX.ins.Open();
                bc.ShowCondition();
                return;
            }

            if (ClientData.GetGuildBuilding(bc.buildingData.id).type == 10)
            {
                ButtonSFX.ins.Click();
                this.StopCoroutine("UseGuildBuild");
                this.StartCoroutine(UseGuildBuild(bc));
            }
            else
            {
                ButtonSFX.ins.Open();
                helpGuildBuildPage.Setup(bc.buildingData);
                helpGuildBuildPage.gameObject.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// Asks the server to use the building, queues any returned rewards, refreshes buildingDate500
    /// and reloads the list. The refresh and reload happen even when the use call failed.
    /// </summary>
    private IEnumerator UseGuildBuild(KnightsBuildingCard bc)
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("guildID", ClientData.instance.UserData.KnightsGuild.guildID);
        param.Add("building_id", bc.buildingData.building_id);

        ServerResponseObject SRO = new ServerResponseObject();
        yield return StartCoroutine(ServerUtil.RESTCall("UseGuildBuild", param, SRO));
        if (SRO.IsFailed)
        {
            Debug.LogWarning("UseGuildBuild failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
        }
        else if (SRO.Result.Length > 5 && SRO.Result.Substring(0, 5) == "error")	// error_
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
            UIFrameManager.HandleError(SRO.Result);
        }
        else
        {
            // Replaces the queue with the returned rewards, which FixedUpdate then shows.
            useGuildBuildResults = JsonMapper.ToObject<List<UseGuildBuildResult>>(SRO.Result);
        }

        ServerResponseObject SRO2 = new ServerResponseObject();

        Dictionary<string, object> param2 = new Dictionary<string, object>();
        param2.Add("UID", ClientData.instance.UserData.UID);

        yield return StartCoroutine(ServerUtil.RESTCall("GetBuildingDate", param2, SRO2));
        if (SRO2.IsFailed)
        {
            Debug.LogWarning("Refresh Building Date failed!");
        }
        else
        {
            BuildingDate bdDate = JsonMapper.ToObject<BuildingDate>(SRO2.Result);
            // The stored date is overwritten only when the reply holds a value, so a missing field
            // keeps the old one.
            if (bdDate != null && bdDate.buildingDate500 != null)
            {
                ClientData.instance.UserData.buildingDate500 = bdDate.buildingDate500;
            }
        }

        yield return StartCoroutine(ListGuildBuild());

        BaseLobbyMode.instance.CloseConnectingPage();
    }

    /// <summary>
    /// Static, so every instance shares it. It is cleared before a reload to keep the scroll
    /// position and set back to true at the end of each ShowBuilding.
    /// </summary>
    private static bool needResetBuildCardPos = true;
    public void OnHelpGuildBuild(HelpGuildBuildPage bp)
    {
        ButtonSFX.ins.Ok();
        this.StopCoroutine("HelpGuildBuild");
        this.StartCoroutine(HelpGuildBuild(bp));
    }

    /// <summary>
    /// Sends the donation with one resource entry per material slot. It then refreshes user data
    /// and reloads the list whether or not the server accepted the donation.
    /// </summary>
    private IEnumerator HelpGuildBuild(HelpGuildBuildPage bp)
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("guildID", ClientData.instance.UserData.KnightsGuild.guildID);
        param.Add("building_id", ClientData.GetGuildBuilding(bp.building.id).building_id);
        
        List<HelpGuildBuildResource> helpResources = new List<HelpGuildBuildResource>();
        for (int i = 0; i < bp.materialType.Length; i++)
        {
            // Slots whose type is "0" are left out of the request.
            if (bp.materialType[i] == "0")
                continue;
            
            HelpGuildBuildResource tempRsc = new HelpGuildBuildResource();
            tempRsc.id = bp.materialID[i];
            tempRsc.type = bp.materialType[i];
            tempRsc.amount = Convert.ToInt32(bp.useCount[i]);
            
            helpResources.Add(tempRsc);
        }
        param.Add("resource", helpResources);

        ServerResponseObject SRO = new ServerResponseObject();
        yield return StartCoroutine(ServerUtil.RESTCall("HelpGuildBuild", param, SRO));
        if (SRO.IsFailed)
        {
            Debug.LogWarning("HelpGuildBuild failed!!!");
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), "Error " + SRO.Result, null);
        }
        else if (SRO.Result.Length > 5 && SRO.Result.Substring(0, 5) == "error")	// error_
        {
            Debug.LogWarning(SRO.Result);
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get(SRO.Result), null);
            UIFrameManager.HandleError(SRO.Result);
        }
        else
        {
            // These are recorded only on success, so ListGuildBuild shows a donation message only
            // after an accepted donation.
            helpingBuildID = ClientData.GetGuildBuilding(bp.building.id).building_id;
            helpingBuildLevel = ClientData.GetGuildBuilding(bp.building.id).lv;
        }

        yield return StartCoroutine(BaseLobbyMode.instance.OnlyUpdateUserData());
        
        // Reset the user data, so don't need to move building scroll to original pos
        needResetBuildCardPos = false;
        yield return StartCoroutine(ListGuildBuild());

        BaseLobbyMode.instance.CloseConnectingPage();
    }
    
    /// <summary>
    /// A manual change also stops the automatic rotation for the rest of this opening. OnOpen
    /// starts it again.
    /// </summary>
    public void ChangeBuildingInfo()
    {
        ButtonSFX.ins.Click();
        changeBuildingInfo();
        isPlayBuildingInfo = false;
    }

    private void changeBuildingInfo()
    {
        // Advances modulo the prefab's label count, so with 3 labels the index runs 1, 2, 0, 1.
        // Every card shows only its label at that index.
        infoIndex = (++infoIndex) % knightsBuildingPrefab.GetComponent<KnightsBuildingCard>().buildingInfoLabel.Count;

        for (int i = 0; i < buildingCardList.Count; ++i)
        {
            for (int j = 0; j < buildingCardList[i].buildingInfoLabel.Count; ++j)
            {
                buildingCardList[i].buildingInfoLabel[j].gameObject.SetActive(j == infoIndex);
            }
        }
    }

    private IEnumerator PlayBuildingInfo()
    {
        // The loop ends once a manual change clears isPlayBuildingInfo. The check after the wait
        // stops that last pending step from advancing the label again.
        while (isPlayBuildingInfo)
        {
            yield return new WaitForSeconds(playBuildingInfoTime);

            if (isPlayBuildingInfo)
                changeBuildingInfo();
        }
    }
        

    /// <summary>
    /// Shows the cards of one tab. Type 0 shows every card, 50 shows every building whose type is
    /// above 49, and any other value needs an exact type match. Cards with no data, at level 0 or
    /// with no building definition are always hidden.
    /// </summary>
    public void ShowBuilding(int type)
    {
        currentType = type;
        // The scroll is reset both before and after the grid is laid out, unless a donation reload
        // cleared the flag.
        if (needResetBuildCardPos)
        {
            if (TheScroll != null)
                TheScroll.ResetPosition();
        }

        foreach (KnightsBuildingCard card in buildingCardList)
        {
            if (card.buildingData == null)
            {
                card.gameObject.SetActive(false);
                continue;
            }
            
            if (card.buildingData.lv == 0)
            {
                card.gameObject.SetActive(false);
                continue;
            }

            if (type == 0)
                card.gameObject.SetActive(true);
            else
            {
                GuildBuilding origin = ClientData.GetGuildBuilding(card.buildingData.id);
                
                if (origin == null)
                {
                    card.gameObject.SetActive(false);
                    Debug.LogWarning("id:" + card.buildingData.id + " is not found.");
                    continue;
                }

                card.gameObject.SetActive(type == 50 ? origin.type > 49 : type == origin.type);
            }
        }

        if (itemGrid != null)
        {
            itemGrid.repositionNow = true;
            itemGrid.Reposition();
        }

        if (needResetBuildCardPos)
        {
            if (TheScroll != null)
                TheScroll.ResetPosition();
        }
        needResetBuildCardPos = true;
    }

    /// <summary>
    /// Hides the previously active tab object and shows activeGO. The click sound plays only when a
    /// previous tab existed, so the first selection is silent. idxStr is read as a number, so "050"
    /// gives type 50.
    /// </summary>
    public void OnClickTab(GameObject activeGO, string idxStr)
    {
        if (activeObejct != null)
        {
            activeObejct.SetActive(false);
            ButtonSFX.ins.Click();
        }

        activeObejct = activeGO;
        activeObejct.SetActive(true);

        ShowBuilding(Convert.ToInt32(idxStr));
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
    }

    void FixedUpdate()
    {
        // One reward is shown per step, and only while the panel is hidden, so queued rewards
        // appear one after another each time the panel closes.
        if (useGuildBuildResults.Count > 0 && !getItemPanel.gameObject.activeSelf)
        {
			// Types other than the five listed stay ObjectType.MAX.
			ObjectType ot = ObjectType.MAX;
			switch(useGuildBuildResults[0].type)
			{
			case "item": ot = ObjectType.Item; break;
			case "gold": ot = ObjectType.Gold; break;
			case "gem": ot = ObjectType.Gem; break;
			case "skill": ot = ObjectType.Skill; break;
			case "unit": ot = ObjectType.Unit; break;
			}
			getItemPanel.Show(ot, useGuildBuildResults[0].value, useGuildBuildResults[0].amount);
            useGuildBuildResults.RemoveAt(0);
            getItemPanelControll.SetActive(true);
        }
    }

    void Update()
    {
    }

}

/// <summary>
/// One reward returned by UseGuildBuild. type is one of the strings mapped in FixedUpdate, and
/// value and amount are passed to the item panel.
/// </summary>
public class UseGuildBuildResult
{
    public string type;
    public int value;
    public int amount;
}

/// <summary>
/// One donated material in the HelpGuildBuild request, built from one slot of the donation page.
/// </summary>
public class HelpGuildBuildResource
{
    public string type;
    public int id;
    public int amount;
}

/// <summary>
/// Reply of GetBuildingDate. Only buildingDate500 is read.
/// </summary>
public class BuildingDate
{
    public string buildingDate500;
}
