/*
 * Lets the player choose a sort key for a parent page's list of units, skills, weapons or guilds.
 * Setup must run before opening to supply the parent, the current key and an optional Back
 * callback. OnOpen then picks the button set from param[2] and places the selection sprite on the
 * button named by the current key. It also enables, colors and labels each button according to
 * canUseCondition. Choosing a button writes its name into the parent's sortingKey, asks the parent
 * to refresh and closes the page. OnClose calls Back and empties the button list.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISortingPage : UIFramePage
{
    public UIFramePage Parent;
    public UIGrid UnitGrid;
    public UIGrid SkillGrid;
    public UIGrid WeaponGrid;
    public UIGrid GuildGrid;
    public List<UIButton> UnitBtnList;
    public List<UIButton> SkillBtnList;
    public List<UIButton> WeaponBtnList;
    public List<UIButton> GuildBtnList;
    public UISprite SelectSprite;

    public GameObject ForUnits;
    public GameObject ForSkills;
    public GameObject ForWeapons;
    public GameObject ForGuilds;

    private string selectKey;
    private bool isUnits;
    private bool isSkills;
    private bool isWeapons;
    private bool isGuilds;

    /// <summary>
    /// Working copy of the current mode's buttons, filled by SetActiveTarget only while it is
    /// empty.
    /// </summary>
    private List<UIButton> sortObj = new List<UIButton>();

    private string normalSName = "button_01";
    private string activeSName = "button_02";
    private string disableSName = "button_09";

    /// <summary>
    /// Button colors for keys that can and cannot be used in the current view.
    /// </summary>
    private static Color32 defaultColor = new Color32(255, 236, 199, 255);
    private static Color32 disableColor = new Color32(148, 123, 73, 255);

    void Start()
    {
    }

    void Update()
    {
    }

    public override void OnOpen(string[] param)
    {
        // The friends and library views use the unit buttons, and the skill library uses the skill
        // buttons.
        isUnits = param.Length > 2 && (param[2].Equals("units")
             || param[2].Equals("friends") || param[2].Equals("library"));
        isSkills = param.Length > 2 && (param[2].Equals("skills") || param[2].Equals("skillslib"));
        isWeapons = param.Length > 2 && param[2].Equals("weapons");
        isGuilds = param.Length > 2 && param[2].Equals("guilds");

        ForUnits.SetActive(isUnits);
        ForSkills.SetActive(isSkills);
        ForWeapons.SetActive(isWeapons);
        if (ForGuilds != null)
        {
            ForGuilds.SetActive(isGuilds);
        }
        // Fills sortObj for this mode and places the selection sprite on the saved key's button.
        SetActiveTarget(null, selectKey);

        foreach (var item in sortObj)
        {
            // Without a third param, no button is changed.
            if (param.Length < 3) continue;

            if (item.name.Equals("ID"))
            {
                item.gameObject.SetActive(!param[2].Equals("friends"));
            }

            bool check = canUseCondition(item.name, param[2]);
            if (check == true)
            {
                item.defaultColor = defaultColor;
            }
            else
            {
                item.defaultColor = disableColor;
            }
            // A disallowed button gets the dark color and the disabled sprite; in library mode,
            // for example, Level is greyed out.
            item.enabled = check;
            UILabel label = item.GetComponentInChildren<UILabel>();
            // In friends mode the ID button's label reads the UserID caption; otherwise it shows
            // the button name.
            if (label != null && item.name.Equals("ID"))
            {
                if (param[2].Equals("friends"))
                {
                    label.text = Caption.Get("UserID");
                }
                else
                {
                    label.text = item.name;
                }
            }
            UISprite sprite = item.GetComponentInChildren<UISprite>();
            if (sprite != null)
            {
                if (check == true)
                {
                    sprite.spriteName = normalSName;
                }
                else
                {
                    sprite.spriteName = disableSName;
                }
            }
        }

        UnitGrid.repositionNow = true;
        SkillGrid.repositionNow = true;
        if (GuildGrid != null)
        {
            GuildGrid.repositionNow = true;
        }

        base.OnOpen(param);
    }

    public override void OnClose()
    {
        if (Back != null)
        {
            Back();
        }

        // Emptying sortObj lets the next OnOpen refill it from the new mode's list, since
        // SetActiveTarget fills it only while it is empty.
        sortObj.Clear();

        base.OnClose();
    }

    public void Setup(UIFramePage parent, string defaultKey, SendBack back = null)
    {
        Parent = parent;
        selectKey = defaultKey;
        Back = back;
    }

    /// <summary>
    /// Returns false only for the listed keys of three views. Friends blocks LimitBreak and
    /// Seniority; library blocks Seniority, Level and LimitBreak; skillslib blocks Seniority and
    /// NumPossessed. An empty or null view allows all keys.
    /// </summary>
    public bool canUseCondition(string btnName, string oriented)
    {
        if (string.IsNullOrEmpty(oriented))
            return true;
        if (oriented.Equals("friends"))
        {
            if (btnName.Equals("LimitBreak") || btnName.Equals("Seniority"))
                return false;
        }
        else if (oriented.Equals("library"))
        {
            if (btnName.Equals("Seniority") || btnName.Equals("Level") || btnName.Equals("LimitBreak"))
                return false;
        }
        else if (oriented.Equals("skillslib"))
        {
            if (btnName.Equals("Seniority") || btnName.Equals("NumPossessed"))
                return false;
        }
        return true;
    }

    public void SelectSortKey(UIButton target)
    {
        // A null target just closes the page without changing the key.
        ButtonSFX.ins.Close();
        if (target != null)
        {
            selectKey = target.name;

            Parent.sortingKey = target.name;
            Parent.RefreshSortCap();
            SelectSprite.enabled = true;
            SetActiveTarget(target);
        }

        UIFrameManager.CloseURL(URL);
    }

    public void SetActiveTarget(UIButton target, string keyName = "")
    {
        if (sortObj.Count == 0 && isUnits)
        {
            sortObj = new List<UIButton>(UnitBtnList);
        }
        else if (sortObj.Count == 0 && isSkills)
        {
            sortObj = new List<UIButton>(SkillBtnList);
        }
        else if (sortObj.Count == 0 && isWeapons)
        {
            sortObj = new List<UIButton>(WeaponBtnList);
        }
        else if (sortObj.Count == 0 && isGuilds)
        {
            sortObj = new List<UIButton>(GuildBtnList);
        }
        // With no target given, the button whose name equals keyName is used; if none matches, the
        // sprite is left where it was.
        if (target == null && !string.IsNullOrEmpty(keyName))
        {
            target = sortObj.Find(x => x.name.Equals(keyName));
        }

        if (target == null)
            return;
        // Guild buttons get a wider selection sprite: 335 against 220.
        if (isGuilds)
        {
            SelectSprite.width = 335;
        }
        else
        {
            SelectSprite.width = 220;
        }
        // Reparenting the sprite and resetting its local transform puts it exactly on the chosen
        // button.
        SelectSprite.transform.parent = target.transform;
        MiscUtilities.ResetLocalTransformation(SelectSprite.transform);
    }
}
