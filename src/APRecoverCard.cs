/*
 * Shows one recovery option as a card. Setup only stores the id and type; the visible content is
 * built in OnEnable, so Setup must run before the card is enabled, or the card must be re-enabled,
 * for new values to appear.
 */
using UnityEngine;

public class APRecoverCard : MonoBehaviour
{
    public ItemCard itemObj;
    public UISprite bgSprite;
    public UILabel nameLabel;
    public int id;
    public ObjectType type;
    
	void Start () 
    {
	}
	
	void Update () 
    {
	}
    public void Setup(int _id, ObjectType _type)
    {
        id  = _id;
        type = _type;
    }
    public void Select(bool isSelected)
    {
        if (isSelected) bgSprite.spriteName = "board_00";
        else bgSprite.spriteName = "board_00_1";
    }
    private void OnEnable()
    {
        // Item and Gem show the item card; any other type hides it and leaves the name label
        // unchanged.
        itemObj.gameObject.SetActive(type == ObjectType.Item || type == ObjectType.Gem);
        if (type == ObjectType.Item)
        {
            itemObj.Setup(id, StuffCardType.OnlyIcon);
        }
        else if (type == ObjectType.Gem)
        {
            itemObj.SetupCurrency("gem");
            nameLabel.text = Caption.Get("Gem");
        }
    }

}
