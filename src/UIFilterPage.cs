/*
 * Lets the player pick filter values for a skill, unit or weapon list and hands each change
 * straight back through the nUpdate callback. SetUp must be called first to supply the selected
 * rarities, the selected type values, the two hide flags, the callback and the type values allowed
 * to appear. OnOpen then picks the mode from param[2] and runs Refresh. Each click toggles one
 * entry in the shared lists or flips a flag, redraws the buttons through Refresh and invokes the
 * callback with the current state. Refresh caches each button's FilterBtnValue and sprite in
 * dictionaries, so each button's lookups happen once.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIFilterPage : UIFramePage {
    /// <summary>
    /// Receives the rarity list, the type-value list and the two hide flags after every change.
    /// </summary>
    public delegate void NeedUpdate(List<int> newRares, List<int> newValues, bool newNoShowLv, bool newNoShowNotHave);
	
	public NeedUpdate nUpdate;

    [SerializeField]
    private List<UIButton> rareButtons;
    [SerializeField]
    private List<UIButton> skillTypeButtons;
    [SerializeField]
    private List<UIButton> unitElementButtons;
    [SerializeField]
    private List<UIButton> weaponTypeButtons;
    [SerializeField]
    private UIButton notShowLvSkillButton;
    [SerializeField]
    private UIButton notShowLvUnitButton;
    [SerializeField]
    private UIButton notShowLvWeaponButton;
    [SerializeField]
    private UIButton notShowNotHaveButton;
    [SerializeField]
    private GameObject forSkillType;
    [SerializeField]
    private GameObject forUnitElement;
    [SerializeField]
    private GameObject forWeaponType;
    [SerializeField]
    private UIGrid forSkillGrid;
    [SerializeField]
    private UIGrid forUnitGrid;
    [SerializeField]
    private UIGrid forWeaponGrid;

    private UIScrollView forSkillScrollView;
    private UIScrollView forWeaponScrollView;

    /// <summary>
    /// Per-button caches filled lazily by Refresh; a button is added the first time it is seen and
    /// reused afterwards.
    /// </summary>
    private Dictionary<UIButton, UISprite> buttonSprites;
    private Dictionary<UIButton, FilterBtnValue> buttonFilterValues;

    /// <summary>
    /// rares and values hold the caller's own list objects, so toggles made here change the
    /// caller's lists as well as being passed to nUpdate.
    /// </summary>
    private List<int> rares;
    private List<int> values;
    /// <summary>
    /// Type values whose buttons may appear; an empty list means every type button is shown.
    /// </summary>
    private List<int> showValues;

    private bool noShowLv;
    private bool noShowNotHave;
    private bool filterSkill;
    private bool filterUnit;
    private bool filterWeapon;

    /// <summary>
    /// Sprite names for an unselected and a selected button.
    /// </summary>
    private string normalSName = "button_01";
    private string activeSName = "button_02";

    /// <summary>
    /// Sets up.
    /// </summary>
    /// <param name='setRares'>
    /// Set rares.
    /// </param>
    /// <param name='setValues'>
    /// Type values: skill type for skills, element type for units, weapon type for weapons.
    /// </param>
    /// <param name='setNoShowLv'>
    /// Set no show lv.
    /// </param>
    /// <param name='setNoShowNotHave'>
    /// Set no show not-have flag.
    /// </param>
    /// <param name='setCb'>
    /// Set cb.
    /// </param>
    /// <param name='showValues'>
    /// Set show values, in default it would be empty, then show all type.
    /// </param>
    public void SetUp(List<int> setRares, List<int> setValues, bool setNoShowLv, bool setNoShowNotHave, NeedUpdate setCb, List<int> showValues) {
        rares = setRares;
        values = setValues;
        noShowLv = setNoShowLv;
        noShowNotHave = setNoShowNotHave;

        // An empty showValues clears this page's own list, creating it on first use, rather than
        // storing the caller's empty list. A non-empty one is stored as the same object.
        if (showValues.Count < 1) {
            if (this.showValues == null) {
                this.showValues = new List<int>();
            } else {
                this.showValues.Clear();
            }
        } else if (showValues.Count > 0) {
            this.showValues = showValues;
        }

        nUpdate = setCb;
    }

    public override void OnOpen(string[] param) {
        // param[2] picks at most one mode. Any other value, or fewer than three params, leaves all
        // three flags false, which hides every type section.
        filterSkill = (param.Length > 2) && param[2].Equals("skill");
        filterUnit = (param.Length > 2) && param[2].Equals("unit");
        filterWeapon = (param.Length > 2) && param[2].Equals("weapon");

        Refresh(true);
    }

    public void OnClickRareButton(FilterBtnValue fbValue) {
        // Toggles the button's rarity: a present rarity is removed and an absent one is added, so
        // a second click undoes the first.
        if (rares.Contains(fbValue.rare)) {
            rares.Remove(fbValue.rare);
        } else {
            rares.Add(fbValue.rare);
        }

        CallUpdate();
    }

    public void OnClickValueButton(FilterBtnValue fbValue) {
        // The value is read from the field matching the mode; the weapon field is used whenever
        // neither skill nor unit mode is on.
        int value = 
            filterSkill ? (int)fbValue.skillType :
            filterUnit ? fbValue.elementType :
            fbValue.weaponType;
        if (values.Contains(value)) {
            values.Remove(value);
        } else {
            values.Add(value);
        }

        CallUpdate();
    }

    /// <summary>
    /// Flips the hide-level flag; whichever mode is active reads this same flag for its button.
    /// </summary>
    public void OnClickNotShowLvButton() {
        noShowLv = !noShowLv;

        CallUpdate();
    }

    public void OnClickNotShowNotHaveButton() {
        noShowNotHave = !noShowNotHave;

        CallUpdate();
    }

    public void OnClickClose() {
        UIFrameManager.CloseURL(URL);
    }

    void Awake() {
    }

    void Start() {
    }

    /// <summary>
    /// Rebuilds every button's look from the current state. resetPos is true only when called from
    /// OnOpen, so clicks keep the scroll positions.
    /// </summary>
    private void Refresh(bool resetPos = false) {
        if (buttonSprites == null) {
            buttonSprites = new Dictionary<UIButton, UISprite>();
        }
        if (buttonFilterValues == null) {
            buttonFilterValues = new Dictionary<UIButton, FilterBtnValue>();
        }

        // At most one container is active, and the sections below check activeInHierarchy, so only
        // the visible type section is redrawn.
        forUnitElement.SetActive(filterUnit);
        forSkillType.SetActive(filterSkill);
        forWeaponType.SetActive(filterWeapon);

        if (resetPos) {
            if (filterSkill) {
                // Scroll views are found once, lazily, and only for the skill and weapon sections.
                if (forSkillScrollView == null) {
                    forSkillScrollView = forSkillType.GetComponentInChildren<UIScrollView>();
                }
                forSkillScrollView.ResetPosition();
            }
            if (filterWeapon) {
                if (forWeaponScrollView == null) {
                    forWeaponScrollView = forWeaponType.GetComponentInChildren<UIScrollView>();
                }
                forWeaponScrollView.ResetPosition();
            }
        }

        /*
         * For Rare.
         */

        for (int count = 0; count < rareButtons.Count; count++) {
            // Rarity buttons are redrawn in every mode. Each one looks up its cached
            // FilterBtnValue and sprite, fetching and caching them on first use.
            FilterBtnValue fbValue = null;

            buttonFilterValues.TryGetValue(rareButtons[count], out fbValue);
            if (fbValue == null) {
                fbValue = rareButtons[count].GetComponent<FilterBtnValue>();
                buttonFilterValues.Add(rareButtons[count], fbValue);
            }

            UISprite uiSprite = null;

            buttonSprites.TryGetValue(rareButtons[count], out uiSprite);
            if (uiSprite == null) {
                uiSprite = rareButtons[count].GetComponentInChildren<UISprite>();
                buttonSprites.Add(rareButtons[count], uiSprite);
            }

            // Selected rarities show the active sprite; for example, rares holding 3 lights the
            // button whose rare is 3.
            if (rares.Contains(fbValue.rare)) {
                uiSprite.spriteName = activeSName;
            } else {
                uiSprite.spriteName = normalSName;
            }
        }

        /*
         * For SkillType.
         */

        if (forSkillType.activeInHierarchy) {
            // Set when any button's visibility changes, so the grid is repositioned once, and only
            // when needed.
            bool needReposition = false;

            for (int count = 0; count < skillTypeButtons.Count; count++) {
                FilterBtnValue fbValue = null;

                buttonFilterValues.TryGetValue(skillTypeButtons[count], out fbValue);
                if (fbValue == null) {
                    fbValue = skillTypeButtons[count].GetComponent<FilterBtnValue>();
                    buttonFilterValues.Add(skillTypeButtons[count], fbValue);
                }

                UISprite uiSprite = null;

                buttonSprites.TryGetValue(skillTypeButtons[count], out uiSprite);
                if (uiSprite == null) {
                    uiSprite = skillTypeButtons[count].GetComponentInChildren<UISprite>();
                    buttonSprites.Add(skillTypeButtons[count], uiSprite);
                }

                bool origActive = true;

                // With showValues empty every button stays visible; otherwise a button whose skill
                // type is absent from it is hidden.
                if (showValues.Count > 0) {
                    if (!showValues.Contains((int)fbValue.skillType)) {
                        origActive = false;
                    }
                }
                // SetActive is called only when the wanted state differs from the current one, and
                // that difference is what marks needReposition.
                if (skillTypeButtons[count].gameObject.activeInHierarchy != origActive) {
                    skillTypeButtons[count].gameObject.SetActive(origActive);

                    needReposition = true;
                }

                // The selection highlight does not depend on visibility: a hidden button still
                // gets its sprite set.
                if (values.Contains((int)fbValue.skillType)) {
                    uiSprite.spriteName = activeSName;
                } else {
                    uiSprite.spriteName = normalSName;
                }
            }
            if (needReposition) {
                forSkillGrid.Reposition();
            }
        }

        /*
         * For UnitElement.
         */

        if (forUnitElement.activeInHierarchy) {
            // Same steps as the skill section, keyed by element type.
            bool needReposition = false;

            for (int count = 0; count < unitElementButtons.Count; count++) {
                FilterBtnValue fbValue = null;

                buttonFilterValues.TryGetValue(unitElementButtons[count], out fbValue);
                if (fbValue == null) {
                    fbValue = unitElementButtons[count].GetComponent<FilterBtnValue>();
                    buttonFilterValues.Add(unitElementButtons[count], fbValue);
                }

                UISprite uiSprite = null;

                buttonSprites.TryGetValue(unitElementButtons[count], out uiSprite);
                if (uiSprite == null) {
                    uiSprite = unitElementButtons[count].GetComponentInChildren<UISprite>();
                    buttonSprites.Add(unitElementButtons[count], uiSprite);
                }

                bool origActive = true;

                if (showValues.Count > 0) {
                    if (!showValues.Contains(fbValue.elementType)) {
                        origActive = false;
                    }
                }
                if (unitElementButtons[count].gameObject.activeInHierarchy != origActive) {
                    unitElementButtons[count].gameObject.SetActive(origActive);

                    needReposition = true;
                }

                if (values.Contains(fbValue.elementType)) {
                    uiSprite.spriteName = activeSName;
                } else {
                    uiSprite.spriteName = normalSName;
                }
            }
            if (needReposition) {
                forUnitGrid.Reposition();
            }
        }

        /*
         * For WeaponType.
         */

        if (forWeaponType.activeInHierarchy) {
            // Same steps again, keyed by weapon type.
            bool needReposition = false;

            for (int count = 0; count < weaponTypeButtons.Count; count++) {
                FilterBtnValue fbValue = null;

                buttonFilterValues.TryGetValue(weaponTypeButtons[count], out fbValue);
                if (fbValue == null) {
                    fbValue = weaponTypeButtons[count].GetComponent<FilterBtnValue>();
                    buttonFilterValues.Add(weaponTypeButtons[count], fbValue);
                }

                UISprite uiSprite = null;

                buttonSprites.TryGetValue(weaponTypeButtons[count], out uiSprite);
                if (uiSprite == null) {
                    uiSprite = weaponTypeButtons[count].GetComponentInChildren<UISprite>();
                    buttonSprites.Add(weaponTypeButtons[count], uiSprite);
                }

                bool origActive = true;

                if (showValues.Count > 0) {
                    if (!showValues.Contains(fbValue.weaponType)) {
                        origActive = false;
                    }
                }
                if (weaponTypeButtons[count].gameObject.activeInHierarchy != origActive) {
                    weaponTypeButtons[count].gameObject.SetActive(origActive);

                    needReposition = true;
                }

                if (values.Contains(fbValue.weaponType)) {
                    uiSprite.spriteName = activeSName;
                } else {
                    uiSprite.spriteName = normalSName;
                }
            }
            if (needReposition) {
                forWeaponGrid.Reposition();
            }
        }

        // One variable is reused across the hide-level buttons; TryGetValue sets it to null
        // whenever the key is missing. Only the button for the current mode is updated.
        UISprite uiSpriteForLv = null;
        if (filterSkill && notShowLvSkillButton != null) {
            buttonSprites.TryGetValue(notShowLvSkillButton, out uiSpriteForLv);
            if (uiSpriteForLv == null) {
                uiSpriteForLv = notShowLvSkillButton.GetComponentInChildren<UISprite>();
                buttonSprites.Add(notShowLvSkillButton, uiSpriteForLv);
            }

            uiSpriteForLv.spriteName = noShowLv ? activeSName : normalSName;
        }
        if (filterUnit && notShowLvUnitButton != null) {
            buttonSprites.TryGetValue(notShowLvUnitButton, out uiSpriteForLv);
            if (uiSpriteForLv == null) {
                uiSpriteForLv = notShowLvUnitButton.GetComponentInChildren<UISprite>();
                buttonSprites.Add(notShowLvUnitButton, uiSpriteForLv);
            }

            uiSpriteForLv.spriteName = noShowLv ? activeSName : normalSName;
        }
        if (filterWeapon && notShowLvWeaponButton != null) {
            buttonSprites.TryGetValue(notShowLvWeaponButton, out uiSpriteForLv);
            if (uiSpriteForLv == null) {
                uiSpriteForLv = notShowLvWeaponButton.GetComponentInChildren<UISprite>();
                buttonSprites.Add(notShowLvWeaponButton, uiSpriteForLv);
            }

            uiSpriteForLv.spriteName = noShowLv ? activeSName : normalSName;
        }
        // The hide-not-owned button is drawn only in skill mode.
        if (filterSkill && notShowNotHaveButton != null)
        {
            uiSpriteForLv = null;
            buttonSprites.TryGetValue(notShowNotHaveButton, out uiSpriteForLv);
            if (uiSpriteForLv == null)
            {
                uiSpriteForLv = notShowNotHaveButton.GetComponentInChildren<UISprite>();
                buttonSprites.Add(notShowNotHaveButton, uiSpriteForLv);
            }

            uiSpriteForLv.spriteName = noShowNotHave ? activeSName : normalSName;
        }
    }
    /// <summary>
    /// Redraws first so the buttons match the new state, then notifies the listener if one is set.
    /// </summary>
    private void CallUpdate() {
        Refresh();
		if(nUpdate != null)
			nUpdate(rares, values, noShowLv, noShowNotHave);
    }
}
