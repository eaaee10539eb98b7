/*
 * Shows one gacha reward. The caller fills id, type, amount and the hidden flags, and OnEnable
 * then activates only the sub-card matching type and fills it, so these fields must be set before
 * the card is enabled.
 */
using UnityEngine;

public class GachaResultCard : MonoBehaviour {
    public UnitsCard unitObj;
    public UILimitCount limitCount;
    public UILabel msgLabel;
    public UISprite newSprite;
    public StuffsCard skillObj;
    public ItemCard itemObj;
    public WeaponsCard weaponObj;

    public int id;
    public ObjectType type;
    public int amount;
    [HideInInspector]
    public int limit;
    [HideInInspector]
    public bool isNew;
    [HideInInspector]
    public bool isFull;
    
    [HideInInspector]
    public string weaponUUID = string.Empty;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    private void OnEnable()
    {
        // Each sub-card is shown only for its own type, so a type outside these four hides all of
        // them and leaves the labels untouched.
        unitObj.gameObject.SetActive(type == ObjectType.Unit);
        skillObj.gameObject.SetActive(type == ObjectType.Skill);
        itemObj.gameObject.SetActive(type == ObjectType.Item);
        weaponObj.gameObject.SetActive(type == ObjectType.Weapon);
        if (type == ObjectType.Unit)
        {
            unitObj.Setup(id, UnitCardType.shortdata);
            // Units show a limit counter, which is replaced by the in-gift caption when isFull is
            // set.
            limitCount.limit = limit;
            limitCount.Modify();

            if (isFull)
            {
                msgLabel.text = Caption.Get("gacha_inGift");
                msgLabel.gameObject.SetActive(true);
                limitCount.gameObject.SetActive(false);
            }
            else
            {
                msgLabel.gameObject.SetActive(false);
                limitCount.gameObject.SetActive(true);
            }
            newSprite.gameObject.SetActive(isNew);
        }
        else if (type == ObjectType.Skill || type == ObjectType.Item )
        {
            if (type == ObjectType.Skill)
                skillObj.Setup(id, StuffCardType.OnlyIcon, false );
            else
                itemObj.Setup(id, StuffCardType.OnlyIcon);
            // Skills and items show the reward count; for example, amount 3 gives the GiftCap
            // caption followed by " x3".
            msgLabel.text = Caption.Get("GiftCap") + " x" + amount.ToString() ;
            msgLabel.gameObject.SetActive(true);
        }
        else if (type == ObjectType.Weapon)
        {
            //GachaAvailableWeapon 說明 因是WishGacha 的武器目前屬非卡面，故無真的武器內容
            if( !string.IsNullOrEmpty(weaponUUID) ) {
                // A weapon is set up by UUID when one is given and by ID otherwise. If the weapon
                // card's setup returns false, this whole card is deactivated.
                this.gameObject.SetActive( weaponObj.Setup(weaponUUID, WeaponCardType.OnlyIcon) );
            }
            else {
                this.gameObject.SetActive( weaponObj.SetUpById(id, WeaponCardType.NoTypeLabel) );
            }
            msgLabel.text = string.Empty;
        }

    }
}
