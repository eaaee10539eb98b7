/*
 * Drives a weapon detail screen with three tabs: a status view of summed and split attributes plus
 * the weapon's skill, a reform view of five forge slots, and an enchant view of three enchant
 * slots. Setup is the entry point: it resolves the weapon object, its design data and the hero
 * wearing it, fills the shared header, rebuilds whichever tab is active and shows a 3D model
 * through two static ModelViewer instances. Reform, reset-all-reform and enchant share one flow. A
 * button fills the tip dialog with the main cost and a check callback, and confirming either sends
 * the request or, when items are short, opens a second tip priced in gems. Each request runs as a
 * coroutine that pumps a weaponSystem enumerator, waits on the response object's IsDone, then
 * refreshes the page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

/// <summary>
/// Per-weapon state (weaponUID, weaponobj, weapondata, heroUID) is filled by Setup and read by
/// every tab builder, cost check and request coroutine, so Setup must have run before any of them.
/// </summary>
public class WeaponDetailPage : UIFramePage
{
	/// <summary>
	/// Identifier of the weapon shown; Setup sets it, and Refresh, the tab builders and every
	/// request pass it on to weaponSystem.
	/// </summary>
	public string weaponUID;
	/// <summary>
	/// Card showing the short data of the current weapon; Awake falls back to the first WeaponsCard
	/// among the children, and Setup and Refresh do nothing while it is still null. Its transform
	/// also becomes the parent of the model viewers.
	/// </summary>
	public WeaponsCard weapon;
    /// <summary>
    /// Sub-page URL built by OnOpen from its third parameter and closed again by OnClose; it stays
    /// empty when OnOpen opened the default status URL, so that one is not closed by OnClose.
    /// </summary>
    public string activeURL;
	
	public ButtonController BackTeamButton;
    public TabPage teamTabpage;
	
	public GameObject LockBtnGO;
	public UILabel StateLabel;
	public GameObject PSkillObj;
	public UISprite TypeSprite;
	public UISlider	expSlider;
	public UILabel expNumLabel;

	public GameObject weaponModelViewerPrefab;
	public GameObject unitModelViewerPrefab;

	/// <summary>
	/// Static, so one unit viewer and one weapon viewer are shared by every instance of this page;
	/// each is created only by the first Setup call that finds it null.
	/// </summary>
	private static ModelViewer unitModelViewer = null;
	private static ModelViewer weaponModelViewer = null;

	/// <summary>
	/// Target used by CheckGoBack; while it is empty, the back check does nothing outside unit
	/// mode.
	/// </summary>
	private string GoBackURL = string.Empty;

	public GameObject skillObj;
	public UISprite skillSprice;
	public UILabel  skillName;
    public StuffsCard skillDetailObj;
    /// <summary>
    /// Skill id copied from weaponobj.skill in SetUpStatus; a negative value means no skill, and
    /// ControlSkillDetailPanel then refuses to open.
    /// </summary>
    private int skillID;


    public UIButton ownerButton;
    public UISprite ownerSprite;
    public UILabel	ownerLabel;
    /// <summary>
    /// The owner label turns the grey of 141/255 on each channel when the weapon already has an
    /// owner and the owner button is disabled, and white when a hero can still be chosen.
    /// </summary>
    private Color	ownerEnabledColor = new Color(1, 1, 1);
    private Color	ownerDisabledColor = new Color(141f/255f, 141f/255f, 141f/255f);

    // tab page
    public GameObject StatusPage;
    public GameObject ReformPage;
    public GameObject EnchantPage;

	/// <summary>
	/// NGUI colour tags, each closed with [-] in the status rows: the first tints the summed value
	/// when reform or enchant add to it, the next two tint the reform and enchant bonuses.
	/// </summary>
	private string attrSumColor = "[FFD78E]";
	private string attrReformColor = "[FFABAB]"; // 紅
	private string attrEnchantColor = "[A1A1FF]"; // 紫
	//Status
	public Camera uiCam;
	public UIWidget modelFrame;
	public UIButton PrevBtn;
	public UIButton NextBtn;
	public UILabel[] AttributeTypeLabel;
	public UILabel[] AttributeNumLabel;
	private string saleKPPrice = "1";
    public UIReformList[] Reformlists;
	/// <summary>
	/// Caption keys indexed by enchantId in ClickEnchantButton, so enchant slot indexes must stay
	/// within 0 to 4.
	/// </summary>
	private string[] NumStrLabel = { "one_Label", "two_Label", "three_Label", "four_Label", "five_Label" };
	/// <summary>
	/// Caption keys indexed by reformId for reform tip titles; reformId is the reform level matched
	/// in SetUpReform, so it stays within 0 to 4.
	/// </summary>
	private string[] TitleStrLabel = { "title_one", "title_two", "title_three", "title_four", "title_five" };
	public UIEnchantList[] EnchantLists;

	public UIWeaponCount ReformCout;
    public UIWeaponCount EnchantCout;
    public GameObject resetAllReformButton;

    /// <summary>
    /// True while the unit model is shown instead of the bare weapon; Setup sets it from whether
    /// heroUID names an owner, and OnClickChangeModel toggles it.
    /// </summary>
    private bool showEquipOwner = false;
    private bool dismissing;

    private bool showLocker = false;

    /// <summary>
    /// Weapon object and its design row, resolved by Setup; the tab builders, cost checks and
    /// showModel all read these.
    /// </summary>
    private WeaponObject weaponobj = null;
    private WeaponDesignData weapondata = null;

    // 總提示
    public GameObject tipPage;
    public GameObject tipPowerupPage;
    public GameObject tipEnchantPage;
    public UILabel tipTiltleLabel;
    public UILabel tipContentLabel;
    public UILabel[] tipCostNameLabel;
    public UILabel[] tipCostNumLabel;
    //強化結果
    public UILabel tipEnchantAttrOldLabel;
    public UILabel tipEnchantAttrNewLabel;

    public LockCard lockPic;
    /// <summary>
    /// Request parameters carried from the tab builders and button handlers into the network
    /// coroutines: reformId and reformCostId come from SetUpReform, reformIdIndex from
    /// ClickReformButton and enchantId from ClickEnchantButton.
    /// </summary>
    private int reformId;
    private int reformIdIndex;
    private int reformCostId;
    private int enchantId;

    /// <summary>
    /// Unit mode hides the previous and next buttons and the back button, and makes CheckGoBack
    /// close the page.
    /// </summary>
    private bool bUnitMode;
    /// <summary>
    /// Id of the unit wearing the weapon, -1 when none. Values from 0 to 1999 label the owner with
    /// the avatar name, and 2000 or above with the unit_ caption for that id.
    /// </summary>
    private int heroUID = -1;

    public GameObject menuButton;

    // 關閉按鈕
    public GameObject backButton;

    public delegate void Callback();
    /// <summary>
    /// Action run when the tip's OK button is pressed; SetPowerUpTip sets it, OnClickTipNo clears
    /// it, and OnClickTipOk leaves it in place.
    /// </summary>
    internal Callback OnClickTip = null;
    private delegate void nonParamFunc();

    /// <summary>
    /// Whether the skill detail panel is open; only ControlSkillDetailPanel flips it.
    /// </summary>
    private bool skillDetailPanelVisible;

    /// <summary>
    /// Resolves the card before any Setup call needs it; a card assigned in the inspector is kept.
    /// </summary>
    private void Awake()
    {
        if(weapon == null)
        {
            weapon = GetComponentInChildren<WeaponsCard>();
        } // if
    }

	// Use this for initialization
	private void Start () 
	{
	}
	
	// Update is called once per frame
	private void Update () 
	{
	}

    /// <summary>
    /// A third parameter opens a sub-page at that name wrapped in slashes, e.g. abc gives /abc/;
    /// without it the status sub-page opens. The tab strip is reset to its first tab and the status
    /// view built, which hides the reform and enchant pages, and the skill info panel starts
    /// closed. SetUpStatus returns at once if Setup has not yet resolved a weapon.
    /// </summary>
    public override void OnOpen(string[] param)
    {
        if (param.Length > 2 && !string.IsNullOrEmpty(param[2]))
        {
            activeURL = "/" + param[2] + "/";
            UIFrameManager.GoURL(activeURL);
        }
        else
        {
            UIFrameManager.GoURL("/weapondetailstatus/");
        }
        
		teamTabpage.openTabA();
        SetUpStatus();
        base.OnOpen(param);
        CloseWeaponInfo();
    }

    public void RefreshPage()
    {
        Setup(weaponUID);
    }

    /// <summary>
    /// Closes only the sub-page recorded in activeURL, then clears it so a later close does nothing
    /// extra.
    /// </summary>
    public override void OnClose()
    {
        if (!string.IsNullOrEmpty(activeURL))
        {
            UIFrameManager.CloseURL(activeURL);
        }
        
        activeURL = string.Empty;
        base.OnClose();
    }

    /// <summary>
    /// Plays the close sound and closes this page by its own URL.
    /// </summary>
    public void Close()
    {
        ButtonSFX.ins.Close();
        UIFrameManager.CloseURL(URL);
    }

	/// <summary>
	/// Shows or hides both browsing buttons together.
	/// </summary>
	public void NextPrevBtnOpen( bool open ){
		NextBtn.gameObject.SetActive(open);
		PrevBtn.gameObject.SetActive(open);
	}

    // called by previous page
    public void Setup(
        string Uid,
        bool unitMode = false
        )
	{
        // Loads the weapon given by Uid and rebuilds the whole page; without a card nothing is
        // loaded and the previous weapon stays on screen. unitMode defaults to false, so any call
        // without it leaves unit mode.
        if ( null == weapon )
            return;

        bUnitMode = unitMode;
		 
		weaponUID = Uid;

		// Looks up which unit wears this weapon; that value decides where the object is fetched,
		// which owner text and model appear and whether the lock is offered.
		heroUID = ClientData.instance.weaponSystem.GetUnitIDByEquipment(weaponUID);

		weapon.Setup(
					Uid,
					WeaponCardType.ShortData
			);
        // Backpack weapons are found by GetWeapon; when that returns null the weapon is fetched
        // from the wearer's equipment instead.
        weaponobj = ClientData.instance.weaponSystem.GetWeapon(weaponUID);
        if(weaponobj == null)
        {
            weaponobj = ClientData.instance.weaponSystem.GetEquipment(weaponUID, heroUID);
        }
        weapondata = ClientData.instance.weaponDesignTable.GetWeaponDesignData(weaponobj.id);
        
        // The lock toggle is shown only for unequipped weapons, and its state mirrors
        // weaponobj.locked.
        lockPic.SetShow(heroUID == -1);
        lockPic.SetLock(weaponobj.locked);
        
        if(weaponobj != null)
		{
            // exp
            int MaxExp = ClientData.instance.weaponSystem.GetWeaponLvUpNeedExp(weaponUID, heroUID);
            // A zero target shows 0/0 with a full bar instead of dividing by zero.
            if(MaxExp != 0)
            {
			    expNumLabel.text = weaponobj.exp.ToString() + "/" + MaxExp.ToString();
                expSlider.value = (float)weaponobj.exp / (float)MaxExp;
            }
            else
            {
                expNumLabel.text = "0/0";
                expSlider.value = 1.0f;
            }

			// weapon type
			TypeSprite.spriteName = string.Format("weapon_type_{0}", weapondata.type);

            Dictionary<int, int> attrSumList = ClientData.instance.weaponSystem.GetWeaponAttr(weaponUID, heroUID);
            Dictionary<int, int> attrCommonList = ClientData.instance.weaponSystem.GetWeaponBasicAttr(weaponUID, heroUID);
            Dictionary<int, int> attrEnchantList = ClientData.instance.weaponSystem.GetWeaponEnchantAttr(weaponUID, heroUID);
            Dictionary<int, int> attrReformList = ClientData.instance.weaponSystem.GetWeaponForgeAttr(weaponUID, heroUID);

			// 修練數
            ReformCout.setNum(
                ClientData.instance.weaponSystem.GetCurWeaponCanReformLevel(weaponUID, heroUID),
                ClientData.instance.weaponSystem.GetCurWeaponReformLevel(weaponUID, heroUID)
                );
            // Both counters receive the level the weapon may reach first and its current level
            // second.
            EnchantCout.setNum(
                ClientData.instance.weaponSystem.GetCurWeaponCanEnchantLevel(weaponUID, heroUID),
                ClientData.instance.weaponSystem.GetCurWeaponEnchantLevel(weaponUID, heroUID)
                );

            // Owner mode is assumed, and only the no-owner branch turns it off; the owner button
            // can be pressed only there, to pick a hero.
            showEquipOwner = true;
            if (heroUID < 2000 && heroUID >= 0)
            {
				ownerLabel.text = Caption.Get("Weapon_owner")+":"+ClientData.instance.AvatarData.name;
                ownerLabel.color = ownerDisabledColor;
                ownerButton.isEnabled = false;
            }
            else if (heroUID >= 2000)
            {
                ownerLabel.text = Caption.Get("Weapon_owner") + ":" + Caption.Get("unit_" + heroUID);
                ownerLabel.color = ownerDisabledColor;
                ownerButton.isEnabled = false;
            } 
            else
            {
				ownerLabel.text = Caption.Get("weapon_choseHero");
                ownerLabel.color = ownerEnabledColor;
                ownerButton.isEnabled = true;

                showEquipOwner = false;
            } // if

            // Refresh Tabpage
            if(StatusPage.activeSelf)
            {
                // Only the tab page currently active is rebuilt; the others are filled when the
                // user switches to them.
                SetUpStatus();
            }

			if(EnchantPage.activeSelf)
			{
				SetUpEnchant();
			}

			if(ReformPage.activeSelf)
			{
				SetUpReform();
			}
            
            // model
            if (unitModelViewer == null)
            {
                // The viewer is parented under the card, bound to the UI camera and model frame,
                // then kept hidden until showModel decides which viewer to show.
                GameObject go = Instantiate(unitModelViewerPrefab) as GameObject;

                go.transform.parent = weapon.transform;

                unitModelViewer = go.GetComponent<ModelViewer>();

                unitModelViewer.SetupCamera(uiCam, modelFrame);

                unitModelViewer.SetVisibility(false);
            }

            if (weaponModelViewer == null)
            {
                GameObject go = Instantiate(weaponModelViewerPrefab) as GameObject;

                go.transform.parent = weapon.transform;

                weaponModelViewer = go.GetComponent<ModelViewer>();

                weaponModelViewer.SetupCamera(uiCam, modelFrame);

				// Only the weapon viewer's camera is moved to this fixed local position.
				weaponModelViewer.camera.transform.localPosition = new Vector3(0f,0.6f,3.31f);

                weaponModelViewer.SetVisibility(false);
            }

			// Called after both viewers exist, since it shows one while hiding the other.
			showModel();
			
            //顯示前後武器
            NextPrevBtnOpen(!bUnitMode);

            // 過濾用頁面
            if (bUnitMode)
            {
                // The menu button sits further right in unit mode, where the back button is
                // hidden.
                menuButton.transform.localPosition = new Vector3(1796f, -8f, 0f);
                backButton.SetActive(false);
            }
            else
            {
                menuButton.transform.localPosition = new Vector3(1689f, -8f, 0f);
                backButton.SetActive(true);
            }
        } // if
    }

    /// <summary>
    /// Opens the skill info panel with its sound; CloseWeaponInfo is the counterpart, and OnOpen
    /// calls it each time the page opens.
    /// </summary>
    public void OpenWeaponInfo()
    {
        PSkillObj.SetActive(true);
        ButtonSFX.ins.Open();
    }

    public void CloseWeaponInfo()
    {
        PSkillObj.SetActive(false);
        ButtonSFX.ins.Close();
    }

    //顯示下一個武器
    public void GoToNext()
    {
        // Steps through the backpack weapon list currently held by BackpackPage. A missing list,
        // or a current weapon not found in it, only logs a warning and changes nothing.
        ButtonSFX.ins.Click();

        List<WeaponObject> backpackWeaponObjs = null;

        backpackWeaponObjs = BackpackPage.nowWeaponObjs;
        if (null == backpackWeaponObjs)
        {
            Debug.LogWarning("!!");
            return;
        }

        int foundIndex = backpackWeaponObjs.FindIndex((WeaponObject obj) =>
            {
                return (obj.uuid == weaponUID);
            });
        if (foundIndex < 0)
        {
            Debug.LogWarning("!!");
            return;
        }

        // The index one past the current one goes to MiscUtilities.WrapInt with the list count,
        // and the weapon at the returned index is loaded through Setup, which also leaves unit
        // mode.
        foundIndex = MiscUtilities.WrapInt(foundIndex + 1, backpackWeaponObjs.Count, 0);

        Setup(backpackWeaponObjs[foundIndex].uuid);
    }

    //顯示前一個武器
    public void GoToPrevious()
    {
        // Same search as GoToNext, passing the index one before the current one to WrapInt.
        ButtonSFX.ins.Click();

        List<WeaponObject> backpackWeaponObjs = null;

        backpackWeaponObjs = BackpackPage.nowWeaponObjs;
        if (null == backpackWeaponObjs)
        {
            Debug.LogWarning("!!");
            return;
        }

        int foundIndex = backpackWeaponObjs.FindIndex((WeaponObject obj) =>
            {
                return (obj.uuid == weaponUID);
            });
        if (foundIndex < 0)
        {
            Debug.LogWarning("!!");
            return;
        }

        foundIndex = MiscUtilities.WrapInt(foundIndex - 1, backpackWeaponObjs.Count, 0);

        Setup(backpackWeaponObjs[foundIndex].uuid);
    }

    public void LockThisWeapon()
    {
        ButtonSFX.ins.Click();
        // Requests the opposite of the current lock state; the icon changes only after NetLock
        // sees a successful reply.
        StartCoroutine(NetLock(!weaponobj.locked));
    }

	public void Refresh()
	{
		// Redraws only the card for the current weapon, leaving tabs and models as they are.
		if (null == weapon)
            return;

        weapon.Setup(
                weaponUID, 
                WeaponCardType.ShortData
            );
	}

    public void SetGobackURL(string backURL)
    {
        GoBackURL = backURL;
    }

    public void CheckGoBack()
    {
        // In unit mode the page just closes. Otherwise, when a return URL was stored, this page's
        // position URL is closed and that URL opened; with neither, nothing happens.
        if(bUnitMode)
        {
            ButtonSFX.ins.Open();
            
            Close();
            return;
        }
        
        if(!string.IsNullOrEmpty(GoBackURL))
        {
            ButtonSFX.ins.Open();            
            UIFrameManager.CloseURL(this.positionURL);
			UIFrameManager.GoURL(GoBackURL);

            return;
        }
    }

    public static string GetElementSpriteName( int origin)
	{
        // Maps an element number to a sprite: 1 to 6 give property_icon_00 to property_icon_05
        // (e.g. 3 gives property_icon_02), -1 gives an empty name, and any other value, 0
        // included, gives property_icon_06.
        if (origin == 1)
        {
            return "property_icon_00";
        }
        else if (origin == 2)
        {
            return "property_icon_01";
        }
        else if (origin == 3)
        {
            return "property_icon_02";
        }
        else if (origin == 4)
        {
            return "property_icon_03";
        }
        else if (origin == 5)
        {
            return "property_icon_04";
        }
        else if (origin == 6)
        {
            return "property_icon_05";
        }
        else if (origin == -1)
        {
            return string.Empty;
        } // if

        return "property_icon_06";
    }

    // Status Mode
    public void SetUpStatus()
    {
		// Before Setup has resolved a weapon there is nothing to show.
		if(weaponobj == null)
        {
            return;
        }
		
		// Exactly one tab page is left active, which is how Setup later tells which tab to
		// rebuild; the reset-all-reform button belongs to the reform tab only.
		StatusPage.SetActive(true);
		ReformPage.SetActive(false);
		EnchantPage.SetActive(false);

        resetAllReformButton.SetActive(false);

		// With a negative skill id the skill row is hidden and the name set to the NoSkill
		// caption.
		skillID = weaponobj.skill;
		if(weaponobj.skill >= 0)
		{								
			skillObj.SetActive(true);
			
            int element = Skill.GetSkill(weaponobj.skill).Element;
			
			skillSprice.spriteName = GetElementSpriteName(element);
			skillName.text = Skill.GetSkill(weaponobj.skill).Name;

            if (skillDetailObj != null)
            {
                
                skillDetailObj.Setup(weaponobj.skill, StuffCardType.ShortData, false);
                // If the detail panel was open the toggle closes it, so each status rebuild leaves
                // the panel closed.
                if (skillDetailPanelVisible)
                {
                    ControlSkillDetailPanel();
                }
            }
		}
		else
		{
			skillSprice.spriteName = string.Empty;
			skillName.text = Caption.Get("NoSkill");
			skillObj.SetActive(false);
        }
		
		
		
		/***** Status *****/
		
        Dictionary<int, int> attrSumList = ClientData.instance.weaponSystem.GetWeaponAttr(weaponUID, heroUID);
        Dictionary<int, int> attrCommonList = ClientData.instance.weaponSystem.GetWeaponBasicAttr(weaponUID, heroUID);
        Dictionary<int, int> attrEnchantList = ClientData.instance.weaponSystem.GetWeaponEnchantAttr(weaponUID, heroUID);
        Dictionary<int, int> attrReformList = ClientData.instance.weaponSystem.GetWeaponForgeAttr(weaponUID, heroUID);

		// i walks the label rows shared by the attribute entries and the combo row.
		int i = 0;
		int attrCount = 0;// 屬性數量

        // 一般能力替換
		foreach (KeyValuePair<int, int> pair in attrSumList)
		{
			// Each attribute fills one row: the sum, tinted when reform or enchant add to it, then
			// base, reform and enchant parts in brackets. E.g. sum 150, base 100, reform 30,
			// enchant 20 gives [FFD78E]150[-]  (100[FFABAB]+30[-][A1A1FF]+20[-]), shown by NGUI as
			// 150 (100+30+20) in three colours; a plain base of 80 gives 80  (80).
			AttributeTypeLabel[i].gameObject.SetActive(true);
			attrCount = 0;
			AttributeTypeLabel[i].text = Caption.Get("UnitProp_" + pair.Key);
            if (attrReformList.ContainsKey(pair.Key) || attrEnchantList.ContainsKey(pair.Key))
            {
                AttributeNumLabel[i].text = attrSumColor + attrSumList[pair.Key] + "[-] ";
            }
            else
            {
                AttributeNumLabel[i].text = attrSumList[pair.Key] + " ";
            }
            AttributeNumLabel[i].text += " ("; // 基本值
            if (attrCommonList.ContainsKey(pair.Key))
            {
                AttributeNumLabel[i].text += attrCommonList[pair.Key];
                attrCount += 1;
            }
            if (attrReformList.ContainsKey(pair.Key))
            {
                AttributeNumLabel[i].text += attrReformColor+"+" + attrReformList[pair.Key] + "[-]";
                attrCount += 1;
            }
            if (attrEnchantList.ContainsKey(pair.Key))
            {
                AttributeNumLabel[i].text += attrEnchantColor + "+" + attrEnchantList[pair.Key] + "[-]";
                attrCount += 1;
            }
			AttributeNumLabel[i].text += ")";
			i += 1;
		}
        // 連動技
        int lv = ClientData.instance.weaponSystem.GetComboLvByWeaponLv(weaponUID, heroUID);
        if (lv > 1)
        {
            AttributeTypeLabel[i].gameObject.SetActive(true);
            AttributeTypeLabel[i].text = Caption.Get("Skill_" + Skill.ComboSkillIndex);
            AttributeNumLabel[i].text =("+" + lv);
            i += 1;
        }
		// Rows after the last used one are hidden up to the seventh; the label arrays need at
		// least seven entries, and the attributes plus the combo row must fit in them.
		for (; i < 7; i++ )
		{
			AttributeTypeLabel[i].gameObject.SetActive(false);
		} // for
    }

    // Reform Mode
    public void SetUpReform()
    {
		// Builds the five forge slots after triggering the reform tutorial; the reset-all button
		// appears only once some reform level has been reached.
		BaseLobbyMode.instance.TriggerTutorial("Tut/weapon_reform");

        StatusPage.SetActive(false);
		ReformPage.SetActive(true);
		EnchantPage.SetActive(false);
		if(ClientData.instance.weaponSystem.GetCurWeaponReformLevel(weaponUID, heroUID) != 0)
		{
			resetAllReformButton.SetActive(true);
		}
		else
		{
			resetAllReformButton.SetActive(false);
		} // if

        // Forge values are shown divided by ten with integer division, so 125 shows as 12.
        int[] attrValue = {
            weapondata.forge_p1/10,
            weapondata.forge_p2/10,
            weapondata.forge_p3/10,
            weapondata.forge_p4/10,
            weapondata.forge_p5/10
        };


        // Per-slot entries from weaponSystem, indexed like the other arrays; it must hold at least
        // five.
        int[] attrType = ClientData.instance.weaponSystem.GetWeaponReformAllLevel();
		int[] attrCostType = { weapondata.forge_cost_1, weapondata.forge_cost_2, weapondata.forge_cost_3, weapondata.forge_cost_4, weapondata.forge_cost_5 };
        for(int i = 0; i < 5; i++)
        {   
            // 是否已開啟
			bool bOpen = (i + 1 <= ClientData.instance.weaponSystem.GetCurWeaponCanReformLevel(weaponUID, heroUID));

            // 是否為屬性按鈕ID
            bool bShine = ClientData.instance.weaponSystem.GetCurWeaponReformLevel(weaponUID, heroUID) == i;
            // A slot is open when its one-based number is within the reachable level, e.g. a
            // reachable level of 3 opens slots 0 to 2. The slot whose index equals the current
            // reform level shines and becomes the target: at level 2, reformId is 2 and
            // reformCostId is forge_cost_3. At level 5 or above no slot matches and both keep
            // their earlier values.
            int hideType = -1;
            if(i == ClientData.instance.weaponSystem.GetCurWeaponReformLevel(weaponUID, heroUID))
            {
                reformId = i;
                reformCostId = attrCostType[i];
            } // if

            //是否已強化
            if(weaponobj.reform.Count > i)
            {
                // Slots already reformed pass the stored reform entry; the others pass -1.
                hideType = weaponobj.reform[i];
            } // if
            Reformlists[i].SetValue( weapondata.base_type_1, weapondata.base_type_2, weapondata.base_type_3, attrValue[i], attrType[i], bOpen, bShine, hideType);
        } // for
    }

    public void SetUpEnchant()
    {
		// Builds the three enchant slots after triggering the enchant tutorial. A slot opens when
		// its one-based number is within the reachable enchant level, and shows the stored type
		// and value, or zeros when the weapon has fewer enchants than slots.
		BaseLobbyMode.instance.TriggerTutorial("Tut/weapon_enchant");

        StatusPage.SetActive(false);
		ReformPage.SetActive(false);
		EnchantPage.SetActive(true);
		resetAllReformButton.SetActive(false);

        int openReformNum = ClientData.instance.weaponSystem.GetWeaponForgeAttr(weaponUID, heroUID).Count;
        int[] attrType = ClientData.instance.weaponSystem.GetWeaponEnchantAllLevel();
        for(int i = 0; i < 3; i++)
        {
            int enchantType = 0;
            int enchantValue = 0;
            bool bOpen = (i + 1 <= ClientData.instance.weaponSystem.GetCurWeaponCanEnchantLevel(weaponUID, heroUID));
            if(weaponobj.enchant.Count > i)
            {
                enchantType = weaponobj.enchant[i].type;
                enchantValue = weaponobj.enchant[i].value;
            } // if
            EnchantLists[i].SetValue(i, enchantType, enchantValue, attrType[i], bOpen);
        } // for
    }

    // 控制提示顯示
    IEnumerator WaitToAskNextMsgBox(
        string title,
        string content,
        Callback go,
        string costName_1 = "",
        string costNum_1 = "",
        string costName_2 = "",
        string costNum_2 = "",
        string costName_3 = "",
        string costNum_3 = "")
    {
        // Shows the connecting page, waits 0.35 s, fills and opens the tip, and removes the
        // connecting page 0.1 s later. This runs from a tip's OK action, and OnClickTipOk hides
        // tipPage right after that action returns, so the next tip has to be opened later or it
        // would be hidden at once.
        BaseLobbyMode.instance.OpenConnectingPage();
        yield return new WaitForSeconds(0.35f);
        SetPowerUpTip(title, content, go, costName_1, costNum_1, costName_2, costNum_2, costName_3, costNum_3);
        yield return new WaitForSeconds(0.1f);
        BaseLobbyMode.instance.CloseConnectingPage();
    }

    // 檢查提示資料
    private void CheckAllReformMainCost()   // 全部重新鍛造的主要消耗檢查
    {
        // Main and gem-substitute costs for resetting all reforms come from the cost table entry
        // named by the RESET_REFORM_COST constant. Enough main items sends the reset at once;
        // otherwise the substitute amounts are summed into owned/needed gems, e.g. 50 gems against
        // amounts 20 and 15 gives 50/35, and a second tip offers CheckAllReformSubCost.
        List<WeaponCostDesignTable.CostData> costMain = new List<WeaponCostDesignTable.CostData>();
        List<WeaponCostDesignTable.CostData> costSub = new List<WeaponCostDesignTable.CostData>();
        int costID = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.RESET_REFORM_COST);    // 取得修煉石頭使用公式
        costMain = ClientData.instance.weaponCostDesignTable.GetMainCostData(costID);    // 取得要用來替代的物品
        costSub = ClientData.instance.weaponCostDesignTable.GetSubCostData(costID); // 取得替代物品所需資源
        if (ClientData.instance.weaponSystem.CheckWeaponCostEnough(costMain))
        { // 所需消耗足夠
            StartCoroutine(NetAllReform());
        }
        else
        {
            WeaponCostDesignTable.CostData[] costDatas = ClientData.instance.weaponSystem.GetHandledSubCostData(costMain, costSub).ToArray();
            string gemStr = ClientData.instance.UserData.gem + "/";
            int reqGem = 0;
            // Null entries returned by GetHandledSubCostData are skipped in the sum.
            for(int i = 0; i < costDatas.Length; i++)
            {
                if (null == costDatas[i])
                {
                    continue;
                }
                reqGem += costDatas[i].amount;
            }
            gemStr += reqGem;
            StartCoroutine(
                WaitToAskNextMsgBox(
                    Caption.Get("weapon_re_reform"),
                    Caption.Get("weapon_replace_msg"),
                    CheckAllReformSubCost,
                    Caption.Get("Gem"),
                    gemStr,
                    string.Empty, string.Empty,
                    string.Empty, string.Empty
                    )
                );
        } // if
    }

    private void CheckAllReformSubCost()    // 全部重新鍛造的替代消耗檢查
    {
        // Runs from the second tip: rereads the costs, sends the reset if the combined substitute
        // list is affordable, and otherwise shows the not-enough-gems message.
        List<WeaponCostDesignTable.CostData> costMain = new List<WeaponCostDesignTable.CostData>();
        List<WeaponCostDesignTable.CostData> costSub = new List<WeaponCostDesignTable.CostData>();
        int costID = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.RESET_REFORM_COST);    // 取得修煉石頭使用公式
        costMain = ClientData.instance.weaponCostDesignTable.GetMainCostData(costID);        // 取得要用來替代的物品
        costSub = ClientData.instance.weaponCostDesignTable.GetSubCostData(costID);     // 取得替代物品所需資源
        List<WeaponCostDesignTable.CostData> allCostList = ClientData.instance.weaponSystem.GetHandledSubCostData(costMain, costSub);
        if (ClientData.instance.weaponSystem.CheckWeaponCostEnough(allCostList))
        {
            StartCoroutine(NetAllReform());
        }
        else
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("weapon_re_reform"), Caption.Get("error_NotEnough_gem"), CloseTip);
        }
    }
    private void CheckReformMainCost()      // 修煉的主要消耗檢查
    {
        // Same main-then-gem check for a single reform, using reformCostId from SetUpReform and
        // the slot title at reformId.
        List<WeaponCostDesignTable.CostData> costMain = new List<WeaponCostDesignTable.CostData>();
        List<WeaponCostDesignTable.CostData> costSub = new List<WeaponCostDesignTable.CostData>();
        int costID = reformCostId;
        costMain = ClientData.instance.weaponCostDesignTable.GetMainCostData(costID);    // 取得要用來替代的物品
        costSub = ClientData.instance.weaponCostDesignTable.GetSubCostData(costID); // 取得替代物品所需資源
        if (ClientData.instance.weaponSystem.CheckWeaponCostEnough(costMain))
        { // 所需消耗足夠
            StartCoroutine(NetReform());
        }
        else
        {
            WeaponCostDesignTable.CostData[] costDatas = ClientData.instance.weaponSystem.GetHandledSubCostData(costMain, costSub).ToArray();
            string gemStr = ClientData.instance.UserData.gem + "/";
            int reqGem = 0;
            for (int i = 0; i < costDatas.Length; i++)
            {
                if (null == costDatas[i])
                {
                    continue;
                }
                reqGem += costDatas[i].amount;
            }
            gemStr += reqGem;
            StartCoroutine(
                WaitToAskNextMsgBox(
                    Caption.Get(TitleStrLabel[reformId]),
                    Caption.Get("weapon_replace_msg"),
                    CheckReformSubCost,
                    Caption.Get("Gem"),
                    gemStr,
                    string.Empty, string.Empty,
                    string.Empty, string.Empty
                    )
                );
        } // if
    }

    private void CheckReformSubCost()       // 修煉的替代消耗檢查
    {
        // Gem-substitute confirmation for a single reform; NetReform is sent only if the combined
        // list is affordable.
        List<WeaponCostDesignTable.CostData> costMain = new List<WeaponCostDesignTable.CostData>();
        List<WeaponCostDesignTable.CostData> costSub = new List<WeaponCostDesignTable.CostData>();
        int costID = reformCostId;
        costMain = ClientData.instance.weaponCostDesignTable.GetMainCostData(costID);        // 取得要用來替代的物品
        costSub = ClientData.instance.weaponCostDesignTable.GetSubCostData(costID);     // 取得替代物品所需資源
        List<WeaponCostDesignTable.CostData> allCostList = ClientData.instance.weaponSystem.GetHandledSubCostData(costMain, costSub);
        if (ClientData.instance.weaponSystem.CheckWeaponCostEnough(allCostList))
        {
            StartCoroutine(NetReform());
        }
        else
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get(TitleStrLabel[reformId]), Caption.Get("error_NotEnough_gem"), CloseTip);
        }
    }
    private void CheckEnchantMainCost()     // 強化的主要消耗檢查
    {
        // Enchant uses the design row's replace_cost for both the main and the substitute check.
        List<WeaponCostDesignTable.CostData> costMain = new List<WeaponCostDesignTable.CostData>();
        List<WeaponCostDesignTable.CostData> costSub = new List<WeaponCostDesignTable.CostData>();
        int costID = weapondata.replace_cost;                                           // 取得武器強化所需消耗ID
        costMain = ClientData.instance.weaponCostDesignTable.GetMainCostData(costID);    // 取得要用來替代的物品
        costSub = ClientData.instance.weaponCostDesignTable.GetSubCostData(costID); // 取得替代物品所需資源
        if (ClientData.instance.weaponSystem.CheckWeaponCostEnough(costMain))
        { // 所需消耗足夠
            StartCoroutine(NetEnchant());
        }
        else
        {
            WeaponCostDesignTable.CostData[] costDatas = ClientData.instance.weaponSystem.GetHandledSubCostData(costMain, costSub).ToArray();
            string gemStr = ClientData.instance.UserData.gem + "/";
            int reqGem = 0;
            for (int i = 0; i < costDatas.Length; i++)
            {
                if (null == costDatas[i])
                {
                    continue;
                }
                reqGem += costDatas[i].amount;
            }
            gemStr += reqGem;
            StartCoroutine(
                WaitToAskNextMsgBox(
                    Caption.Get("weapon_re_enchant"),
                    Caption.Get("weapon_replace_msg"),
                    CheckEnchantSubCost,
                    Caption.Get("Gem"),
                    gemStr,
                    string.Empty, string.Empty,
                    string.Empty, string.Empty
                    )
                );
        } // if
    }

    private void CheckEnchantSubCost()      // 強化的替代消耗檢查
    {
        // Gem-substitute confirmation for an enchant; NetEnchant is sent only if the combined list
        // is affordable.
        List<WeaponCostDesignTable.CostData> costMain = new List<WeaponCostDesignTable.CostData>();
        List<WeaponCostDesignTable.CostData> costSub = new List<WeaponCostDesignTable.CostData>();
        int costID = weapondata.replace_cost;
        costMain = ClientData.instance.weaponCostDesignTable.GetMainCostData(costID);        // 取得要用來替代的物品
        costSub = ClientData.instance.weaponCostDesignTable.GetSubCostData(costID);     // 取得替代物品所需資源
        List<WeaponCostDesignTable.CostData> allCostList = ClientData.instance.weaponSystem.GetHandledSubCostData(costMain, costSub);
        if (ClientData.instance.weaponSystem.CheckWeaponCostEnough(allCostList))
        {
            StartCoroutine(NetEnchant());
        }
        else
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("weapon_re_enchant"), Caption.Get("error_NotEnough_gem"), CloseTip);
        }
    }

    // 按鈕
    public void ClickAllReformButton()
    {
        // Lists up to three main cost entries in the tip with CheckAllReformMainCost as the OK
        // action. A cost type gets its first letter capitalised; if it then starts with Item the
        // caption key adds the item id, e.g. item with id 5 becomes Item_5, otherwise the
        // capitalised type is the key. Each count shows owned/required from GetAnyNum.
        int costID = ClientData.instance.constDesignTable.GetConstValue((int)GameConstDesignTable.BASIC.RESET_REFORM_COST);
        WeaponCostDesignTable.CostData[] costMain = ClientData.instance.weaponCostDesignTable.GetMainCostData(costID).ToArray();
        string[] LabelName = new string[3] { string.Empty, string.Empty, string.Empty };
        string[] numStr = new string[3] { string.Empty, string.Empty, string.Empty };
        for (int i = 0; i < costMain.Length; i++)
        {
            // Zero-amount entries leave their slot empty, and SetPowerUpTip blanks rows two and
            // three when their count is empty; the table must give at most three entries, each
            // with a non-empty type.
            if (costMain[i].amount != 0)
            {
                char[] characters = costMain[i].type.ToCharArray();
                characters[0] = char.ToUpper(characters[0]);
                string s = new string(characters);
                if (s.StartsWith("Item"))
                {
                    LabelName[i] = Caption.Get(s + "_" + costMain[i].itemID);
                }
                else
                {
                    LabelName[i] = Caption.Get(s);
                }
                numStr[i] = ClientData.instance.GetAnyNum(costMain[i].type, costMain[i].itemID) + "/" + costMain[i].amount;
            }
        }

        SetPowerUpTip(Caption.Get("weapon_re_reform"),
                        Caption.Get("weapon_re_reformAll_msg"),
                        CheckAllReformMainCost,
                        LabelName[0],
                        numStr[0],
                        LabelName[1],
                        numStr[1],
                        LabelName[2],
                        numStr[2]
                        );
    }

    public void ClickReformButton(int index, int attrValue)
    {
        // Keeps the chosen slot index for the request; the cost comes from reformCostId, so
        // SetUpReform must have run for this weapon. The message names the UnitProp_ caption for
        // attrValue.
        reformIdIndex = index;
        WeaponCostDesignTable.CostData[] costMain = ClientData.instance.weaponCostDesignTable.GetMainCostData(reformCostId).ToArray();
        string[] LabelName = new string[3] { string.Empty, string.Empty, string.Empty };
        string[] numStr = new string[3] {string.Empty, string.Empty, string.Empty };
        for(int i = 0; i < costMain.Length; i++)
        {
            if(costMain[i].amount != 0)
            {
                char[] characters = costMain[i].type.ToCharArray();
                characters[0] = System.Char.ToUpper(characters[0]);
                string s = new string(characters);
                if (s.StartsWith("Item"))
                {
                    LabelName[i] = Caption.Get(s + "_" + costMain[i].itemID);
                }
                else
                {
                    LabelName[i] = Caption.Get(s);
                }
				numStr[i] = ClientData.instance.GetAnyNum(costMain[i].type, costMain[i].itemID) + "/" + costMain[i].amount;
            }
        }


		SetPowerUpTip(Caption.Get(TitleStrLabel[reformId]),
						string.Format(Caption.Get("weapon_re_reform_msg"),Caption.Get("UnitProp_" + attrValue) ),
                        CheckReformMainCost,
                        LabelName[0],
                        numStr[0],
                        LabelName[1],
                        numStr[1],
                        LabelName[2],
                        numStr[2]
                        );
    }

    public void ClickEnchantButton(int index)
    {
        // enchantId is both the request slot and the index into NumStrLabel, so it must stay
        // within 0 to 4.
        enchantId = index;

        
        WeaponCostDesignTable.CostData[] costMain = ClientData.instance.weaponCostDesignTable.GetMainCostData(weapondata.replace_cost).ToArray();
        string[] LabelName = new string[3] { string.Empty, string.Empty, string.Empty };
        string[] numStr = new string[3] { string.Empty, string.Empty, string.Empty };
        for (int i = 0; i < costMain.Length; i++)
        {
            if (costMain[i].amount != 0)
            {
                char[] characters = costMain[i].type.ToCharArray();
                characters[0] = System.Char.ToUpper(characters[0]);
                string s = new string(characters);
                if (s.StartsWith("Item"))
                {
                    LabelName[i] = Caption.Get(s + "_" + costMain[i].itemID);
                }
                else
                {
                    LabelName[i] = Caption.Get(s);
                }
				numStr[i] = ClientData.instance.GetAnyNum(costMain[i].type, costMain[i].itemID) + "/" + costMain[i].amount;
            }
        }


        SetPowerUpTip(Caption.Get("weapon_re_enchant"),
                        string.Format(Caption.Get("weapon_re_enchant_msg"),Caption.Get(NumStrLabel[enchantId])),
                        CheckEnchantMainCost,
                        LabelName[0],
                        numStr[0],
                        LabelName[1],
                        numStr[1],
                        LabelName[2],
                        numStr[2]
                        );
    }

    private IEnumerator NetReform()
    {
        // Pumps the request enumerator, then polls IsDone each frame. On success the reform tab
        // and the whole page are rebuilt from fresh data; on failure only a warning is logged. The
        // connecting page closes in both cases.
        BaseLobbyMode.instance.OpenConnectingPage();

        WeaponResponseObject wro = new WeaponResponseObject();
        IEnumerator e = ClientData.instance.weaponSystem.ReformWeaponRequest(wro, weaponUID, reformId, reformIdIndex, heroUID);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        while (false == wro.IsDone)
        {
            yield return null;
        }

        if (wro.ErrorCode == 0)
        {
			SetUpReform();
            Setup(weaponUID);
        }
        else
        {
            Debug.LogWarning(wro.ToMessage );
        }

        BaseLobbyMode.instance.CloseConnectingPage();
    }

    private IEnumerator NetAllReform()
    {
        // Resets every reform of the weapon, with the same flow as NetReform.
        BaseLobbyMode.instance.OpenConnectingPage();

        WeaponResponseObject wro = new WeaponResponseObject();
        IEnumerator e = ClientData.instance.weaponSystem.ResetReformRequest(wro, weaponUID, heroUID);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        while (false == wro.IsDone)
        {
            yield return null;
        }

        if (wro.ErrorCode == 0)
        {
			SetUpReform();
            Setup(weaponUID);
        }
        else
        {
            Debug.LogWarning(wro.ToMessage );
        }

        BaseLobbyMode.instance.CloseConnectingPage();
    }

    private IEnumerator NetEnchant()
    {
        // Adds a 0.15 s pause before the request and another after the reply, around the
        // connecting page.
        BaseLobbyMode.instance.OpenConnectingPage();
        yield return new WaitForSeconds(0.15f);
        WeaponResponseObject wro = new WeaponResponseObject();
        IEnumerator e = ClientData.instance.weaponSystem.EnchantWeaponRequest(wro, weaponUID, enchantId, heroUID);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        while (false == wro.IsDone)
        {
            yield return null;
        }

        if (wro.ErrorCode == 0)
        {
			// The reply's first argument is the value after the enchant and the second is the
			// value before it.
			EnchantData _newvalue = (EnchantData)wro.Args[0];
			EnchantData _oldvalue = (EnchantData)wro.Args[1];
			// Each side reads as the attribute caption plus +value, e.g. type 3 value 12 gives the
			// UnitProp_3 caption followed by +12; the result tip then shows both.
			string attrNewLabel = Caption.Get("UnitProp_" + _newvalue.type) + " +" + _newvalue.value;
			string attrOldLabel = Caption.Get("UnitProp_" + _oldvalue.type) + " +" + _oldvalue.value;
			
			SetEnchantTip(attrOldLabel, attrNewLabel);
        }
        else
        {
            Debug.LogWarning(wro.ToMessage );
        }
		yield return new WaitForSeconds(0.15f);
        BaseLobbyMode.instance.CloseConnectingPage();
    }

    private IEnumerator NetLock(bool bLock)
    {
        // No connecting page here. On success the icon is set from weaponobj.locked, so it shows
        // whatever state the lock request left on that object.
        WeaponResponseObject wro = new WeaponResponseObject();
        IEnumerator e = ClientData.instance.weaponSystem.LockWeapon(wro, weaponUID, bLock);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        while (false == wro.IsDone)
        {
            yield return null;
        }

        if (wro.ErrorCode == 0)
        {
            lockPic.SetLock(weaponobj.locked);
        }
        else
        {
            Debug.LogWarning(wro.ToMessage );
        }
    }

	public void OnClickTipOk()
    {
        // The stored action runs before the tip is hidden, so an action that opens another tip
        // must defer it, as WaitToAskNextMsgBox does.
        if(OnClickTip != null)
        {
            OnClickTip();
		}
		
		SystemSFX.GetInstance().Play("SFX/tip");
        
        tipPage.SetActive(false);
        ControlAllModelVisiable(true);
	}

	public void OnClickTipNo()
    {
        // Dismisses the tip and drops the pending action so a later OK cannot run it.
        tipPage.SetActive(false);
        ControlAllModelVisiable(true);

        SystemSFX.GetInstance().Play("SFX/tip");

        OnClickTip = null;
	}

    public void CloseTip(GameObject go)
    {
		// Handler passed to OpenMsg for the not-enough-gems messages; it only plays the tip sound.
		SystemSFX.GetInstance().Play("SFX/tip");
    }

    private void SetPowerUpTip(
                    string titleLabel, string contentLabel,  Callback go,
                    string costName_1 = "", string costNum_1 = "",
                    string costName_2 = "", string costNum_2 = "",
                    string costName_3 = "", string costNum_3 = ""
                    )
    {
        // Switches the shared tip to the cost layout. Row one always gets its 1. prefix, even with
        // no name; rows two and three are filled only when their count string is non-empty. Stores
        // go as the OK action and hides the current model while the tip is open.
        tipEnchantPage.SetActive(false);
        tipPowerupPage.SetActive(true);
        tipTiltleLabel.text = titleLabel;
        tipContentLabel.text = contentLabel;

        tipCostNameLabel[0].text = "1." + costName_1;
        tipCostNumLabel[0].text = costNum_1;

        if(costNum_2 != string.Empty)
        {
            tipCostNameLabel[1].text = "2." + costName_2;
            tipCostNumLabel[1].text = costNum_2;
        }
        else
        {
            tipCostNameLabel[1].text = string.Empty;
            tipCostNumLabel[1].text = string.Empty;
        }
        if(costNum_3 != string.Empty)
        {
            tipCostNameLabel[2].text = "3." + costName_3;
            tipCostNumLabel[2].text = costNum_3;
        }
        else
        {
            tipCostNameLabel[2].text = string.Empty;
            tipCostNumLabel[2].text = string.Empty;
        }

        OnClickTip = go;
        
        tipPage.SetActive(true);
        ControlAllModelVisiable(false);
    }

    private void SetEnchantTip( string oldLabel, string newLabel)
    {
        // Switches the shared tip to the enchant result layout with the old and new attribute
        // text; OnClickTip is left unchanged.
        tipEnchantPage.SetActive(true);
        tipPowerupPage.SetActive(false);
        tipTiltleLabel.text = Caption.Get("Weapon_enchantResultMsg");
        tipEnchantAttrOldLabel.text = oldLabel;
        tipEnchantAttrNewLabel.text = newLabel;
        
        tipPage.SetActive(true);
        ControlAllModelVisiable(false);
    }

    //裝備
    public void OnClickGoEquip()
    {
        // Only unequipped weapons can be sent to equipping: the weapon is preselected on the equip
        // page before it opens, and this page then closes.
        if (heroUID == -1)
        {
            ButtonSFX.ins.Click();

            UIFramePage beginPage = UIFrameManager.GetPageFromURL("/equipweaponpage/fixedweapon/");
            EquipWeaponPage equipWeaponPage = beginPage.GetComponent<EquipWeaponPage>();
            equipWeaponPage.SetSelectWeapon(weaponUID);

            UIFrameManager.GoURL("/equipweaponpage/fixedweapon/");
            UIFrameManager.CloseURL("/weapondetailpage/");
        } // if
    }
    
    public void enchantTipYes()
    {
        // Sends the choice from the enchant result tip, true here and false in enchantTipNo, to
        // RevertEnchant; the tip closes at once without waiting for the reply.
        StartCoroutine(NetCheckRealEnchant(true));
        tipPage.SetActive(false);
        ControlAllModelVisiable(true);
    }

    public void enchantTipNo()
    {
        StartCoroutine(NetCheckRealEnchant(false));
        tipPage.SetActive(false);
        ControlAllModelVisiable(true);
    }

    private IEnumerator NetCheckRealEnchant(bool bChange)
    {
        WeaponResponseObject wro = new WeaponResponseObject();
        IEnumerator e = ClientData.instance.weaponSystem.RevertEnchant(wro, weaponUID, bChange, heroUID);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        while (false == wro.IsDone)
        {
            yield return null;
        }

        if (wro.ErrorCode == 0)
        {
            // On success the page is rebuilt and the enchant tab shown again.
            Setup(weaponUID);
            SetUpEnchant();
        }
        else
        {
            Debug.LogWarning(wro.ToMessage );
        }
    }

    // Model Viewer
    private void showModel()
    {
        // With showEquipOwner set, the owner's unit model is shown, otherwise the bare weapon; the
        // other viewer is hidden.
        if (showEquipOwner)
        {
            if (unitModelViewer != null)
            {
                unitModelViewer.Setup(heroUID, true, true);
                unitModelViewer.SetVisibility(true);
                weaponModelViewer.SetVisibility(false);

				// 裝備名稱牌
				if(weapondata.type != 91) // 如果非盾牌
				{
					// For any weapon type other than 91, every weapon slot on the character,
					// inactive ones included, gets the main model if marked main hand and the sub
					// model otherwise.
					WeaponSlot[] allWeaponSlots = unitModelViewer.charModel.transform.GetComponentsInChildren<WeaponSlot>(true);
					for(int i = 0; i < allWeaponSlots.Length; i++)
					{
						if(allWeaponSlots[i].isMainHand)
						{
							allWeaponSlots[i].EquipWeapon(weapondata.model_main);
						} // if
						else
						{
							allWeaponSlots[i].EquipWeapon(weapondata.model_sub);
						} // else
					} // for
				} // if
            }
        } // if
        else
        {
            if (weaponModelViewer != null)
            {
                weaponModelViewer.Setup(weaponobj.id, false, true);
                weaponModelViewer.SetVisibility(true);
                unitModelViewer.SetVisibility(false);

                // The weapon model is turned -90 degrees on x and centred at the viewer's origin.
                weaponModelViewer.Maker.transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
                weaponModelViewer.Maker.transform.localPosition = Vector3.zero;
            }
        } // else
    }

    public void OnClickChangeModel()
    {
        // Only a weapon worn by some unit can switch between the owner model and the weapon model.
        if (heroUID >= 0)
        {
            showEquipOwner = !showEquipOwner;
            showModel();
        } // if
    }

    public void ControlAllModelVisiable(bool visiable)
    {
        // Acts on whichever viewer showModel picked; nothing happens while that viewer does not
        // exist yet.
        if(showEquipOwner)
        {
            if(unitModelViewer == null)
            {
                return;
            }
            unitModelViewer.SetVisibility(visiable);
        }
        else
        {
            if(weaponModelViewer == null)
            {
                return;
            }
            weaponModelViewer.SetVisibility(visiable);
        }
    }

    public void ControlSkillDetailPanel()
    {
        // Nothing to show without a detail object or when the weapon has no skill.
        if(skillDetailObj == null || skillID < 0)
        {
            return;
        }

        ButtonSFX.ins.Click();
        skillDetailPanelVisible = !skillDetailPanelVisible;

        // Opening starts the panel at alpha 0 and fades it to 1 over 0.3 s with HOTween; closing
        // hides it at once.
        if (skillDetailPanelVisible)
        {
            UIPanel skillPanel = skillDetailObj.GetComponent<UIPanel>();
            if (skillPanel != null)
            {
                skillPanel.alpha = 0;
            }
            skillDetailObj.gameObject.SetActive(skillDetailPanelVisible);
            if (skillPanel != null)
            {
                TweenParms tParms = new TweenParms();
                tParms.Prop("alpha", 1f);
                HOTween.To(skillPanel, 0.3f, tParms);
            }
        }
        else
        {
            skillDetailObj.gameObject.SetActive(skillDetailPanelVisible);
        }
    }
}
