/*
 * Shows one gacha offer and asks for confirmation before drawing. Setup copies the lottery list
 * entry, applies any active lotteryMul discount, picks an item or currency icon and fills the
 * price and combo labels. BuyLottery builds the confirmation text from the stored price, currency
 * and combo amount, hides the parent's wheel model while the message is open and calls useLottary
 * for the chosen draw. For daily-limited offers, OnEnable repeats Setup from the current lottery
 * list so the remaining count is refreshed.
 */
using UnityEngine;

public class GachaCard : MonoBehaviour
{
    public UILabel TitleLabel;
	public UISprite ItemSprite;
    public UISprite CurrencySprite;
    public UILabel CurrencyLabel;
    public UILabel PriceLabel;
    public UITexture GachaTexture;

    public GameObject MultiObj;
    
    public UILabel  GachaAmountLabel;
    public GameObject SingleObj;

    public UISprite SaleSprite;

    public int          LotteryID;
    public string       currency;
    public int          comboAmount;
    public int          price;
    public GameObject   DetailBtn;
    
    /// <summary>
    /// Set only in Setup, and BuyLottery and OpenWebView dereference it, so Setup must come first.
    /// </summary>
    private GachaContentPage    mParent;
    private int                 origNum;
    /// <summary>
    /// Stays -1 until an Item_ currency is parsed; BuyLottery checks it before showing the
    /// remaining amount.
    /// </summary>
    private int                 itemID = -1;
	
    private bool                onlyPayment;
    private int                 dailyMax;
    private int                 dailyCount;
    private string              DetailURL = string.Empty;
	
    /// <summary>
    /// Shared by all cards: the atlas of the first ItemSprite to wake, used as the fallback when an
    /// external icon atlas fails to load.
    /// </summary>
    private static UIAtlas defaultItemAtlas = null;
    private void Awake()
    {
        if (defaultItemAtlas == null)
        {
            defaultItemAtlas = ItemSprite.atlas;
        }
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnEnable()
    {
        // dailyMax is 0 until Setup runs, so a card never set up skips this; the first matching
        // entry with a daily limit is used.
        if(dailyMax > 0
           && ClientData.instance.lotteryListObject != null)
        {
            foreach(LotteryListObject v in ClientData.instance.lotteryListObject)
            {
                if(v.lotteryID == LotteryID
                   && v.dailyMax > 0)
                {
                    Setup(v, mParent);
                    break;
                }
            }
        }
    }

    public void Setup(LotteryListObject llObj , GachaContentPage parent)
    {
        if (llObj == null)
        {
            Debug.LogError("lottery list object is null ?!!!!!");
            return;
        }
        mParent = parent;

        LotteryID = llObj.lotteryID;
        // Capitalises the first letter, so coin type "gem" becomes "Gem"; the Gold, Gem and Item_
        // checks below rely on this form.
        currency = llObj.coinType.Substring(0, 1).ToUpper() + llObj.coinType.Substring(1);
        comboAmount = llObj.comboAmount;
        price = llObj.coinNum;
        origNum = llObj.coinNum;
        DetailURL = llObj.URL;
        DetailBtn.gameObject.SetActive(!string.IsNullOrEmpty(DetailURL));
        onlyPayment = llObj.onlyPayment;

        dailyMax = llObj.dailyMax;
        dailyCount = llObj.dailyCount;

        // The discount comes from an activity of type lotteryMul whose lottery list contains this
        // lottery's ID.
        var tActivityObject = ClientData.instance.GetActivityDataObject(
            data => {
                if(data.type != "lotteryMul")
                    return false;
                return data.lottery.IndexOf(LotteryID) > -1;
            }
        );

        if(tActivityObject != null )
        {
            // value is applied per thousand, so coinNum 300 with value 800 gives floor(300 * 800 /
            // 1000) = 240.
            price = Mathf.FloorToInt((float)llObj.coinNum * (float)tActivityObject.value / 1000f);
        }

        //设置最低限价为1
        if( price < 1 ) price = 1;

        TitleLabel.text     = Caption.Get(llObj.caption);

        // For example, currency "Item_25" means the cost is paid with item ID 25.
        bool tIsItemType    = currency.Contains("Item_");

        if (tIsItemType)
        {
            string idString = currency.Replace("Item_", string.Empty );
			if(!int.TryParse(idString, out this.itemID))
            {
                itemID = 10;
                // 緣由 : 目前道具決定權在伺服器,若伺服器沒給予正確道具ID,則Fail-Safe為高級抽卷券
                DebugUI.SendErrorMsg("gacha currency use item but no give ID, lotID["+llObj.lotteryID+"]");
            }
            string relativePathToChange, newFileName;
            // The external icon is loaded by path; if that atlas cannot be loaded, the shared
            // default atlas and the built-in icon name are restored.
            if(ClientData.extIconsMap.GetPathAndName(IconType.Item, itemID, out relativePathToChange,out newFileName))
            {
                ItemSprite.atlas = AssetManager.GetInstance().LoadTextureAtlas(relativePathToChange);
                ItemSprite.spriteName = newFileName;
                
                if( ItemSprite.atlas == null )
                {
                    ItemSprite.atlas = defaultItemAtlas;
                    ItemSprite.spriteName = ItemCard.GetItemIconName( itemID ); 
                }
            }
            else
            {
                ItemSprite.spriteName = ItemCard.GetItemIconName( itemID );
            }

            CurrencyLabel.text = Caption.Get( currency );
        }
        else
        {
            // Other currencies use a sprite named from the lowercased coin type plus "1", and show
            // the raw coin type as text.
            CurrencySprite.spriteName = "icon_" + llObj.coinType.ToString().ToLower() + "1";
            CurrencyLabel.text = llObj.coinType.ToString();
        }

        ItemSprite.gameObject.SetActive(tIsItemType);
        CurrencySprite.gameObject.SetActive(!tIsItemType);

        // With a discount, NGUI [i][s] markup strikes the original price and puts the new one
        // below, for example 300 over 240.
        if (tActivityObject == null || price == llObj.coinNum )
        {
            PriceLabel.text = llObj.coinNum.ToString();
        }
        else
        {
            PriceLabel.text = string.Format( "[i][s]{0}[/s][/i]\n{1}", llObj.coinNum, price );
        }
        
        // The label is updated only for ten-draw offers; otherwise it keeps its previous text.
        if ( CanBuyTenTimes() )
        {
            GachaAmountLabel.text = Mathf.Abs( llObj.comboAmount ).ToString() + Caption.Get("Gacha10");
        }

        SaleSprite.gameObject.SetActive( tActivityObject != null && ( price != llObj.coinNum ) );
    }

    public void BuyLottery()
    {
        ButtonSFX.ins.Open();
        string detailText = string.Empty;
        // An offer with comboAmount -10 sells only the ten-draw, so the single-draw line is left
        // out.
        if(!OnlyBuyTenTimes())
        {
            detailText += Caption.Get("Gacha1")+Caption.Get("LotteryConsume");
            if(price == origNum)
            {
                detailText += price.ToString();
            }
            else
            {
                detailText += string.Format("[i][s]{0}[/s][/i]{1}", origNum, price);
            }

            if (currency.Contains("Gold"))
            {
                detailText += Caption.Get("LotteryGoldQuant");
            }
            else
            {
                detailText += Caption.Get("LotteryQuant");
            }
        }

        if ( CanBuyTenTimes() )
        {
            // Ten-draw totals are multiplied by |comboAmount|, so price 240 with original 300
            // shows 3000 struck through and then 2400.
            detailText += (detailText == string.Empty ? " " : "\n") + Mathf.Abs( comboAmount ) + Caption.Get("Gacha10")+Caption.Get("LotteryConsume");
            if(price == origNum)
            {
                detailText += (price * Mathf.Abs(comboAmount)).ToString();
            }
            else
            {
                detailText += string.Format("[i][s]{0}[/s][/i]{1}", origNum * Mathf.Abs(comboAmount), price * Mathf.Abs(comboAmount));
            }

            if (currency.Contains("Gold"))
            {
                detailText += Caption.Get("LotteryGoldQuant");
            }
            else
            {
                detailText += Caption.Get("LotteryQuant");
            }

            if (currency.Equals("Gem"))
            {
                detailText += "\n" + string.Format( Caption.Get("Gacha10Hint"), Mathf.Abs( comboAmount ) );
            }
        }

        string tQuestion = string.Empty;
        // The question names the cost. It uses the item caption, the currency caption, or, for
        // payment-only offers, the paid gem caption with the user's agem count.
        if (currency.Contains("Item_"))
        {
            tQuestion = Caption.Get(currency);
            if(itemID > -1)
            {
                detailText += "\n(" + Caption.Get("RemainingAmount") + ClientData.instance.GetItemNum(itemID) + ")";
            }
        }
        else if (!onlyPayment)
        {
            tQuestion = Caption.Get(currency);
        }
        else
        {
            int tAgemCount = ClientData.instance.UserData.agem;
            string tAgemText = string.Format(Caption.Get( "IAGemCount" ), tAgemCount);
            tQuestion = string.Format("{0}{1}", Caption.Get( "IAGem"), tAgemText );
        }
        
        mParent.gachaShowWheel.CloseModel();
        string message = string.Format( Caption.Get("LotteryAsk"), tQuestion, detailText );
        // Daily-limited offers are prefixed with the limit and the draws left, clamped at zero, so
        // dailyMax 3 with dailyCount 5 shows 0.
        message = dailyMax > 0 ? string.Format( "{0}{1}\n{2}", Caption.Get("GachaLimit"), string.Format( Caption.Get("GachaLeft"), Mathf.Max( 0, dailyMax - dailyCount ) ), message ) : message;
        // The first callback draws once, the second draws ten when allowed, and the third reopens
        // the wheel model closed above.
        BaseLobbyMode.instance.OpenGachaMsg(Caption.Get("gacha_title"), message,
           CanBuyTenTimes(), OnlyBuyTenTimes(),
           delegate(GameObject go)
           {
               BaseLobbyMode.instance.useLottary(LotteryID, false);
           },
           delegate(GameObject go)
           {
               BaseLobbyMode.instance.useLottary(LotteryID, CanBuyTenTimes());
           }
           ,
           delegate(GameObject go)
           { 
               mParent.gachaShowWheel.OpenModel(); 
           }
           );
    }
    public void OpenWebView()
    {
		//內容不為空白
        if (DetailURL != string.Empty)
        {
			//開啟WebView
            ButtonSFX.ins.Open();
            Debug.LogWarning( DetailURL );
			// OpenModel is handed to the web view as a callback, and then the model is hidden.
			mParent.webView.OpenActivityDetail( DetailURL, mParent.gachaShowWheel.OpenModel );
            mParent.gachaShowWheel.CloseModel();
        }
    }

    bool CanBuyTenTimes()
    {
        // Both 10 and -10 allow the ten-draw; -10 also rules out the single draw.
        return comboAmount == -10 || comboAmount == 10;
    }

    bool OnlyBuyTenTimes()
    {
        return comboAmount == -10;
    }
}
