/*
 * Runs the lobby home page. On open it locks or unlocks feature buttons from player progress and
 * server-supplied URLs. It rebuilds a horizontal strip of activity banners, each with a matching
 * pagination dot, and restarts a two-label scrolling marquee. Banner textures come from a
 * coroutine that reads each URL from a disk file named by the URL's hash, or from the network, and
 * stores the result in a static dictionary shared by every instance; once its static flag is set,
 * later rebuilds take textures from that dictionary. Update auto-scrolls the banners back and
 * forth after a quiet period, and a centring callback keeps the highlighted dot in step with
 * manual drags.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HomePage : UIFramePage {
	public UILabel[] marqueeLabels;
	public GameObject newGiftSprite;

	public GameObject actBannerPrefab;
	public UIGrid actGrid;
	public UICenterOnChild actCenterController;
	private UIPanel scrollPanel;
	public UIScrollView scrollView;
	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awakened page.
	/// </summary>
	public static HomePage instance_;

    public GameObject raidButton;
	
	public GameObject songButton;
	public GameObject knightsGuildButton;
	public GameObject guildButton;
	public GameObject songTip;
	public GameObject knightsGuildTip;

    public GameObject ClubButton;
    public GameObject GamerButton;
    public GameObject InvisibleButton;
    public UITexture InvisibleTexture;
    public UILabel InvisibleLabel;

    public NewNextStage nextStageButton;

	public GameObject bannerIdxPrefab;
	public UIGrid bannerIdxGrid;
	
	public WebViewPage webView;
    public WebViewPage fullVerWebView;
    
    internal string cacheDir = string.Empty;
    internal string cacheWWW = string.Empty;

    string gamerURL = String.Empty;
    string guildURL = String.Empty;

    /// <summary>
    /// One dot sprite per banner card built by SetupActivityData. Its Count is the banner count
    /// that AutoMoveBanner bounces between.
    /// </summary>
    List<UISprite> bannerIdxSprites;

    /// <summary>
    /// Compared in Update against the time since the last drag or auto move.
    /// </summary>
    private static int bannerAutoMoveTime = 5; //การ Auto Move 5 วินาที


    void Awake() {
		instance_=this;
        cacheDir = Application.persistentDataPath + "/basebanner/";
        cacheWWW = "file:///" + Application.persistentDataPath + "/basebanner/";
		// Records the resting spot of the first label; MarqueeCoroutine slides labels into and out
		// of this position. This only happens with exactly two labels, the same condition OnOpen
		// checks before starting the marquee.
		if (marqueeLabels.Length == 2) {
			this.marqueePos = marqueeLabels[0].transform.localPosition;
		}
		
		this.bannerWidth = actGrid.cellWidth;
		this.scrollPos = scrollView.transform;

		//default the first banner , then get from cache or network
		if(ClientData.instance.activityInfos != null){
			// The shared cache is emptied and the flag reset before each pass, so
			// SetupActivityData keeps prefab textures until the pass ends, and every in-time
			// banner is read again from disk or network. The coroutine reads activityInfos.Length,
			// which is why it only starts when the list exists.
			if(HomePage.cachedBanners == null) HomePage.cachedBanners = new Dictionary<string, Texture2D>();
			HomePage.cachedBanners.Clear();
			
			if(!Directory.Exists(cacheDir)) Directory.CreateDirectory(cacheDir);
			HomePage.bannerDownloaded = false;
			CoroutineHub.GetInstance().StartCoroutine(DownloadAndReplaceBannerTex());
		}

		// Fires when the scroll view snaps a child to the centre. A child without an ActivityCard
		// counts as index 0. Because UpdateBannerIdx also stores activeBannerIdx, auto-scrolling
		// resumes from the banner the user dragged to.
		actCenterController.onCenter = (GameObject cObj) => {
			int bannerIdx = 0;
			ActivityCard c = cObj.GetComponent<ActivityCard>();
			if (c != null) {
				bannerIdx = c.cardIdx;
			}
			UpdateBannerIdx(bannerIdx);
		};
        // A non-zero value arms the auto-move timer in Update.
        myTime = DateTime.Now.Ticks;
	}
	
    void OnEnable() {
        if (this.scrollPanel == null) {
            // Cached lazily because AutoMoveBanner tweens this panel's transform and clip offset.
            this.scrollPanel = this.scrollView.GetComponent<UIPanel>();
        }
        if (ClientData.instance.webAnnoURLs.ContainsKey("BahamutGamerURL")) {
            gamerURL = ClientData.instance.webAnnoURLs["BahamutGamerURL"];
        }
        // The button shows only when a non-empty URL is held.
        if (gamerURL != String.Empty && gamerURL != null) {
            GamerButton.SetActive(true);
        } else {
            GamerButton.SetActive(false);
        }
        RefreshButton();
	}
	
	/// <summary>
	/// Shows the link button only when the user data holds a non-empty fullVerURL. With no user
	/// data, the button keeps its current state.
	/// </summary>
	public void RefreshButton() {
        if (ClientData.instance.UserData != null) {
            if (ClientData.instance.UserData.fullVerURL != null && ClientData.instance.UserData.fullVerURL != String.Empty) {
                InvisibleButton.SetActive(true);
            } else {
                InvisibleButton.SetActive(false);
            }
        }
    }

    long myTime;
    void Update() {
        if (myTime > 0) {
            // Ticks are 100-nanosecond units. Dragging keeps pushing the start time forward, so
            // the banner only moves after a drag-free stretch; each auto move restarts the count.
            if (scrollView.isDragging) {
                myTime = DateTime.Now.Ticks;
            } else {
                var compareTime = DateTime.Now.Ticks - myTime;
                TimeSpan ts = new TimeSpan(compareTime);
                if (ts.Seconds >= HomePage.bannerAutoMoveTime) {
                    AutoMoveBanner();
                    myTime = DateTime.Now.Ticks;
                }

            }
        }
    }

    IEnumerator DownloadInvisibleImg() {
        // With no image URL, the texture widget is hidden and nothing is fetched.
        if (ClientData.instance.UserData.fullVerImgURL == null || ClientData.instance.UserData.fullVerImgURL == String.Empty) {
            InvisibleTexture.gameObject.SetActive(false);
            yield break;
        }
        Texture2D tex = null;
        bool needSave = true;
        if (HomePage.cachedBanners == null) HomePage.cachedBanners = new Dictionary<string, Texture2D>();
        if (!Directory.Exists(cacheDir)) Directory.CreateDirectory(cacheDir);
        if (!HomePage.cachedBanners.TryGetValue(ClientData.instance.UserData.fullVerImgURL, out tex)) {
            WWW downloader;
            if (File.Exists(cacheDir + ClientData.instance.UserData.fullVerImgURL.GetHashCode().ToString())) {
                downloader = new WWW(cacheWWW + ClientData.instance.UserData.fullVerImgURL.GetHashCode().ToString());
                needSave = false;
            } else {
                downloader = new WWW(ClientData.instance.UserData.fullVerImgURL);
            }
            yield return downloader;
			
			if (downloader.error == null) {
				tex = downloader.texture;
				// The dictionary is shared with the banner pass, which may add the same URL while
				// this coroutine is waiting, so the key is checked first.
				if(!HomePage.cachedBanners.ContainsKey(ClientData.instance.UserData.fullVerImgURL))HomePage.cachedBanners.Add(ClientData.instance.UserData.fullVerImgURL, tex);
                if (needSave) {
                    BinaryWriter writer = new BinaryWriter(File.OpenWrite(cacheDir + ClientData.instance.UserData.fullVerImgURL.GetHashCode().ToString()));
                    writer.Write(downloader.bytes);
                    writer.Flush();
                    writer.Close();
                }
            } else {
                Debug.LogWarning("download invisible banner failed! url = " + ClientData.instance.UserData.fullVerImgURL);
            }
        }
        // tex stays null when the download failed; the widget then keeps whatever texture it had.
        if(this.InvisibleTexture != null && tex != null){
            if (!InvisibleTexture.gameObject.activeSelf) {
                InvisibleTexture.gameObject.SetActive(true);
            }
            this.InvisibleTexture.mainTexture = tex;
        }
        if (this.InvisibleLabel != null && ClientData.instance.UserData.fullVerMsg != null) {
            this.InvisibleLabel.text = ClientData.instance.UserData.fullVerMsg;
        } else if (this.InvisibleLabel != null) {
            this.InvisibleLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// +1 or -1. It flips at either end so auto-scroll ping-pongs.
    /// </summary>
    int autoDirection = 1;

	public void AutoMoveBanner(){
        if (bannerIdxSprites == null) {
            bannerIdxSprites = new List<UISprite>();
        }
		// Auto-scroll ping-pongs across the banners. With 3 banners it goes 0,1,2,1,0,1... With one
		// banner or none there is nowhere to move, so nothing happens.
		if (bannerIdxSprites.Count <= 1) {
			return;
		}
		// Example with 3 banners, index 2 and direction +1: 2+1 >= 3, so the direction becomes -1
		// and the next target is 1.
		if (this.activeBannerIdx + this.autoDirection >= bannerIdxSprites.Count) {
			this.autoDirection = -1;
		} else if (this.activeBannerIdx + this.autoDirection < 0) {
			this.autoDirection = 1;
		}

		// Worked numbers for cellWidth 600, index 1, direction +1: movement 600 and cumulation 600
		// give a panel position x of -1200 and a clip offset x of 1200. Moving the panel left
		// while shifting its clip offset right by the same amount keeps the clipped window over
		// the next banner. Both tweens run for 0.5 s.
		float movement = this.autoDirection * this.actGrid.cellWidth;
		float cumulation = this.activeBannerIdx * this.actGrid.cellWidth;
		Vector3 moveTarget = new Vector3(cumulation*-1, 0f) + new Vector3(-movement, 0f);
		Vector2 offsetTarget = new Vector2(cumulation, 0f) + new Vector2(movement, 0f);
		
		Holoville.HOTween.TweenParms springParms = new Holoville.HOTween.TweenParms();
		Holoville.HOTween.TweenParms offsetParms = new Holoville.HOTween.TweenParms();
		springParms.Ease(Holoville.HOTween.EaseType.EaseOutCirc);
		offsetParms.Ease(Holoville.HOTween.EaseType.EaseOutCirc);
		springParms.Prop("localPosition", moveTarget);
		offsetParms.Prop("clipOffset", offsetTarget);
		
		Holoville.HOTween.HOTween.To(this.scrollPanel.transform, 0.5f, springParms);
		Holoville.HOTween.HOTween.To(this.scrollPanel, 0.5f, offsetParms);

		// The dot and activeBannerIdx change at once, not when the tween finishes.
		int target = this.activeBannerIdx + this.autoDirection;
		this.UpdateBannerIdx(target);
	}
	
	/// <summary>
	/// Only direct child widgets are tinted, grey when locked. Disabling both the collider and the
	/// UIButton stops clicks. The target needs both components.
	/// </summary>
	void ButtonSwitch(GameObject target, bool turnOn) {
		List<UIWidget> widgetList = new List<UIWidget>();
		foreach (Transform t in target.transform) {
			UIWidget w = t.GetComponent<UIWidget>();
			if (w != null) widgetList.Add(w);
		}

		for (int i = 0; i < widgetList.Count; i++) {
			widgetList[i].color = (turnOn ? Color.white : Color.grey);
		}

		target.collider.enabled = turnOn;

		UIButton b = target.GetComponent<UIButton>();
		b.enabled = turnOn;
	}

	/// <summary>
	/// Also resets the tip's own widget colour to white.
	/// </summary>
	void ButtonStateTips(GameObject target, bool turnON){
		target.SetActive(turnON);
		UIWidget w = target.transform.GetComponent<UIWidget>();
		if(w!=null){
			w.color = Color.white;
		}
	}
	
	public override void OnOpen(string[] param) {
        // Without user data the page neither refreshes nor calls base.OnOpen.
        if (ClientData.instance.UserData == null) {
            return;
        }
		webView.CloseActivityDetail();
		fullVerWebView.CloseActivityDetail();
		if (raidButton != null) {
			Dictionary<KeyValuePair<int, int>,QuestObject> currentRaid = QuestGroupObject.GetCurrentRaidQuest();
			// The raid button is usable only while at least one current raid quest exists.
			if (currentRaid == null || currentRaid.Count == 0) {
				ButtonSwitch(raidButton, false);
			} else {
				ButtonSwitch(raidButton, true);
			}
		}
		
		if(songButton != null){
			nextStageButton.Setup();
			int bigPart, smallPart;
			NewNextStage.GetProgress (out bigPart, out smallPart);
			// Progress below 2-6 locks the button. For example, 2-5 is locked, while 2-6 and 3-1
			// are unlocked.
			if (bigPart < 2 || (bigPart == 2 && smallPart < 6)) {
				ButtonSwitch (songButton, false);
				ButtonStateTips(songTip, true);
			} else {
				ButtonSwitch (songButton, true);
				ButtonStateTips(songTip, false);
			}

            //Add Feed Back Pop UP
            if(ClientFlag.Get("QuestPass")==0 && bigPart ==2 && smallPart == 6){
                ClientFlag.Set("QuestPass", ClientFlag.Get("QuestPass") + 1);
                BaseLobbyMode.instance.OpenMsgSetYesNo(Caption.Get("FeedBackTitle"), Caption.Get("FeedBackContent"), Caption.Get("FeedBackClick"), Caption.Get("FeedBackDismiss"), OpenFeedBack, JumpToShop);
            }
		}
		
		if (knightsGuildButton != null) {

			UserDataObject user = ClientData.instance.UserData;
			UnitObject mainUnit = null;
			// Picks the highest-level unit among the player's main units. With none, the guild
			// button stays locked.
			for (int i = 0; i < user.units.Count; i++) {
				if(!UnitDataObject.IsMyMainUnit(user.units[i].id)) continue;
				if(mainUnit == null || mainUnit.GetLv() < user.units[i].GetLv()) {
					mainUnit = user.units[i];
				}
			}
			KnightsGuildSetting s = ClientData.GetGuildSetting();
			if(mainUnit == null || mainUnit.GetLv() < s.Restricts.enableLevel){
				knightsGuildTip.GetComponent<UILabel>().text = Caption.Get("OpenTips_knights", new string[]{s.Restricts.enableLevel.ToString()});
				ButtonSwitch(knightsGuildButton, false);
				ButtonStateTips(knightsGuildTip,true);
			}else{
				ButtonSwitch(knightsGuildButton, true);
				ButtonStateTips(knightsGuildTip, false);
			}
		}

        if (guildButton != null) {
            if (ClientData.instance.webAnnoURLs.ContainsKey("GuildProfileURL")) {
                guildURL = ClientData.instance.webAnnoURLs["GuildProfileURL"];
                // A URL ending in a uid query gets the player's UID appended, for example
                // "...?uid=" followed by the UID.
                if (guildURL.Contains("?uid=")) {
                    guildURL += ClientData.instance.UserData.UID;
                }
                if (guildURL != null && guildURL != string.Empty) {
                    guildButton.gameObject.SetActive(true);
                } else {
                    guildButton.gameObject.SetActive(false);
                }
            } else {
                guildButton.gameObject.SetActive(false);
            }
        }

		// The marquee is started by name, so the named StopCoroutine can end an earlier run before
		// ResetMarquee settles running tweens and a fresh loop starts.
		if (marqueeLabels.Length != 2) {
			Debug.LogWarning("Bad marquee!!");
		} else {
			SetupMarqueeStrs();
			StopCoroutine("MarqueeCoroutine");
			ResetMarquee();
			StartCoroutine("MarqueeCoroutine");
		}

		GoUpdateBanner();
		
		UIFrameManager.GoURL("/bottomicon/");
		UIFrameManager.GoURL("/bgpage/homepage");

        //當回來覺得圖片有異常的情況,重新刷新banner
        if (BaseLobbyMode.instance.isUseBackQuestURL) {
            //當在任務結束，遇到等級獎勵，所以先 談出任務結束的 UI ，所以在此等待一下。
            for (float wait = 0.1f; wait <= 0.2f; wait += 0.02f) {
                CoroutineHub.GetInstance().StartCoroutine(MiscUtilities.DelayedLambda0Arg(wait, delegate() {
                    GoUpdateBanner();
                }));
            }
            // Cleared so the extra rebuilds only follow that one return.
            BaseLobbyMode.instance.isUseBackQuestURL = false;
        }
        // Runs on every open, so a changed image URL is picked up; a cached URL is served straight
        // from the dictionary.
        CoroutineHub.GetInstance().StartCoroutine(DownloadInvisibleImg());
		base.OnOpen(param);
	}

	void GoUpdateBanner(){
		if (actGrid != null && actBannerPrefab != null) {
			this.SetupActivityData();
		}
	}
	
	public override void OnClose() {
		UIFrameManager.CloseURL("/bottomicon/");
		// The marquee is stopped here and restarted on the next open.
		StopCoroutine("MarqueeCoroutine");
		ResetMarquee();
		StopCoroutine("DownloadAndReplaceBannerTex");
		base.OnClose();
	}

    public void OpenGamer() {
        // A missing URL plays the cancel sound instead of opening anything.
        if (string.IsNullOrEmpty(gamerURL)) {
            ButtonSFX.ins.Cancel();
            return;
        }
        ButtonSFX.ins.Click();
        webView.OpenActivityDetail(gamerURL);
    }

    public void OpenGuild() {
        if (string.IsNullOrEmpty(guildURL)) {
            ButtonSFX.ins.Cancel();
            return;
        }
        ButtonSFX.ins.Click();
        fullVerWebView.OpenActivityDetail(guildURL);
    }

    public void ClickVisibleBtn() {
        Debug.LogWarning(" click btn: "+ClientData.instance.UserData.fullVerURL);
        if (ClientData.instance.UserData.fullVerURL == string.Empty || ClientData.instance.UserData.fullVerURL == null) {
            return;
        }
        ButtonSFX.ins.Open();

        // A URL starting with '/' is an in-app route: it navigates there and closes the home page.
        // Any other URL opens in the web view, with the UID appended after a uid query. The empty
        // check above guards the index read.
        if (ClientData.instance.UserData.fullVerURL[0] == '/') {
            UIFrameManager.GoURL(ClientData.instance.UserData.fullVerURL);
            BaseLobbyMode.instance.CloseHomePage();
        } else {
            string url = ClientData.instance.UserData.fullVerURL;
            if (url.Contains("?uid=")) {
                url += ClientData.instance.UserData.UID;
            }
            fullVerWebView.OpenActivityDetail(url);
        }

    }

	void SetupActivityData() {
		// Old cards and dots are destroyed before new ones are added.
		this.scrollView.ResetPosition();
		this.actGrid.GetChildList().ForEach((Transform t) => {
			GameObject.Destroy(t.gameObject);
		});
		this.bannerIdxGrid.GetChildList().ForEach((Transform t) => {
			GameObject.Destroy(t.gameObject);
		});
		
		DateTime approxNow = ClientData.GetApproxServerTime(false);
		this.activityURL.Clear();
		this.activityStr.Clear();
		if (ClientData.instance.activityInfos == null || ClientData.instance.activityInfos.Length == 0) {
			return;
		}
		if (bannerIdxSprites == null) {
			bannerIdxSprites = new List<UISprite>();
		}
		bannerIdxSprites.Clear();

		// cardIdx counts only in-time activities, so it matches the dot's position. For example,
		// with A out of time followed by B and C, B gets 0 and C gets 1.
		int cardIdx = 0;
		for (int idx = 0; idx < ClientData.instance.activityInfos.Length; idx++) {
			ActivityInfo info = ClientData.instance.activityInfos[idx];
			if (!info.IsInTime(approxNow)) continue;
			
			GameObject obj = GameObject.Instantiate(this.actBannerPrefab) as GameObject;
			this.actGrid.AddChild(obj.transform);
			obj.transform.ResetLocalTransformation();
			
			ActivityCard card = obj.GetComponent<ActivityCard>();
			card.Setup(info);
			card.cardIdx = cardIdx;
			cardIdx++;
			
			//replace with cached banner texture if downloaded
			if(HomePage.bannerDownloaded){
				Texture2D tex = null;
				if(HomePage.cachedBanners.TryGetValue(info.bannerURL, out tex)){
					card.banner.mainTexture = tex;
				}
			}

			obj = GameObject.Instantiate(this.bannerIdxPrefab) as GameObject;
			obj.SetActive(true);
			this.bannerIdxGrid.AddChild(obj.transform);
			obj.transform.ResetLocalTransformation();
			bannerIdxSprites.Add(obj.GetComponent<UISprite>());
			
			card.mParent = this;
			
		}

		// The grids are repositioned and the view reset after the new children are added, and the
		// first dot is lit.
		actGrid.repositionNow = true;
		bannerIdxGrid.repositionNow = true;
		scrollView.ResetPosition();
		if (bannerIdxSprites.Count > 0) {
			UpdateBannerIdx(0);
		}
	}

    int activeBannerIdx = 0;
    int activityIdx;

	/// <summary>
	/// Exactly the dot at idx gets the active sprite name; all others get the inactive one.
	/// </summary>
	void UpdateBannerIdx(int idx) {
		if (bannerIdxSprites != null) {
			for (int b = 0; b < bannerIdxSprites.Count; b++) {
				bannerIdxSprites[b].spriteName = (b == idx ? "board_pagination01" : "board_pagination00");
			}
			activeBannerIdx = idx;
		}
	}
	
	float bannerWidth;
    Transform scrollPos;
	static Dictionary<string, Texture2D> cachedBanners;
	static bool bannerDownloaded = false;
	
	/// <summary>
	/// Walks in-time activities in order, one download at a time. After each one, it patches every
	/// card in the active grid whose bannerURL matches. It relies on Awake having created
	/// cachedBanners.
	/// </summary>
	IEnumerator DownloadAndReplaceBannerTex () {
		DateTime now = ClientData.GetApproxServerTime(false);
		for (int i = 0; i < ClientData.instance.activityInfos.Length; ++i) {
			ActivityInfo info = ClientData.instance.activityInfos[i];
			if (!info.IsInTime(now)) continue;
			bool needSave = true;

			Texture2D tex = null;
			if (!cachedBanners.TryGetValue(info.bannerURL, out tex)) {
				WWW downloader;
                if (File.Exists(cacheDir + info.bannerURL.GetHashCode().ToString())) {
                    downloader = new WWW(cacheWWW + info.bannerURL.GetHashCode().ToString());
                    needSave = false;
                } else {
                    downloader = new WWW(info.bannerURL);
                }
				yield return downloader;
				if (downloader.error == null) {
					tex = downloader.texture;
					cachedBanners.Add(info.bannerURL, tex);
                    if (needSave) {
                        BinaryWriter writer = new BinaryWriter(File.OpenWrite(cacheDir + info.bannerURL.GetHashCode().ToString()));
                        writer.Write(downloader.bytes);
                        writer.Flush();
                        writer.Close();
                    }
				} else {
					Debug.LogWarning("Download banner failed! url=" + info.bannerURL);
				}
			}
			
			if (this.actGrid != null && this.actGrid.gameObject.activeSelf) {
				List<Transform> actChildList = this.actGrid.GetChildList();
				actChildList.ForEach((Transform t) => {
					ActivityCard c = t.GetComponent<ActivityCard>();
					if (c.bannerData != null && c.bannerData.bannerURL.Equals(info.bannerURL)) {
						c.banner.mainTexture = tex;
					}
				});
			}
		}
		// Set only after the whole list is done; from then on SetupActivityData assigns cached
		// textures directly.
		bannerDownloaded = true;
		yield break;
	}
	
    public float marqueePeriod = 1.0f;
    /// <summary>
    /// Horizontal distance a label travels off-screen on each side.
    /// </summary>
    public float newPos = 1920f;
	int marqueeIdx = 0;
    int labelIdx = 0;
	List<string> activityURL = new List<string>();
	List<string> activityStr = new List<string>();
	List<string> marqueeStr = new List<string>();
    Vector3 marqueePos;
	/// <summary>
	/// Collects only the marquee strings that are in time at the approximate server time.
	/// </summary>
	void SetupMarqueeStrs() {
		DateTime approxNow = ClientData.GetApproxServerTime(false);
		this.marqueeStr.Clear();
		for (int i = 0; i < ClientData.instance.marqueeInfos.Length; i++) {
			MarqueeInfo info = ClientData.instance.marqueeInfos[i];
			if (!info.IsInTime(approxNow)) continue;
			this.marqueeStr.Add(info.marquee);
		}
	}
	
	void ResetMarquee(){
		Holoville.HOTween.HOTween.Complete();
	}
	
	/// <summary>
	/// The loop ends when there are no strings. Each 7-second cycle advances the string index and
	/// swaps labels: the other label gets the next string and slides into the resting spot, while
	/// the current one slides newPos to the left. When that slide completes, the current label
	/// jumps newPos to the right, ready to enter on the next cycle.
	/// </summary>
	IEnumerator MarqueeCoroutine() {
		while (true) {
			if (this.marqueeStr == null || this.marqueeStr.Count == 0) break;
			this.marqueeIdx = MiscUtilities.WrapInt(this.marqueeIdx+1, this.marqueeStr.Count, 0);

            Transform t1 = marqueeLabels[labelIdx].transform;
            labelIdx = MiscUtilities.WrapInt(labelIdx + 1, marqueeLabels.Length, 0);
            Transform t2 = marqueeLabels[labelIdx].transform;
            marqueeLabels[labelIdx].text = this.marqueeStr[this.marqueeIdx];
            Holoville.HOTween.TweenParms parameters = new Holoville.HOTween.TweenParms();

			parameters.Ease(Holoville.HOTween.EaseType.Linear);
			parameters.Prop("localPosition", this.marqueePos);
            Holoville.HOTween.HOTween.To(t2, 7.0f, parameters);
			
            parameters.Prop("localPosition", this.marqueePos + new Vector3(-newPos, 0f, 0f));
			parameters.OnComplete(delegate() {
                t1.transform.localPosition = this.marqueePos + new Vector3(newPos, 0f, 0f);
            });
            Holoville.HOTween.HOTween.To(t1, 7.0f, parameters);

            marqueeLabels[labelIdx].text = marqueeStr[this.marqueeIdx];

            // The wait matches the 7-second tweens, so each cycle starts when the last one
            // finishes.
            yield return new WaitForSeconds(7.0f);
		}
	}

    void OpenFeedBack(GameObject o) {
        // Opens the feedback URL in the gacha page's web view only when the key exists with a
        // non-empty value.
        if (ClientData.instance.webAnnoURLs != null) {
            string URL = string.Empty;
            if (ClientData.instance.webAnnoURLs.TryGetValue("FeedbackURL", out URL) && URL != String.Empty) {
                BaseLobbyMode.instance.GetGachaPage().webView.OpenActivityDetail(URL);

            }
        }
    }
    
    void JumpToShop(GameObject o) {
        
		// Uses the same lookup as OpenFeedBack, for the store key.
		if(ClientData.instance.webAnnoURLs != null){
            string URL = string.Empty;
            if (ClientData.instance.webAnnoURLs.TryGetValue("AndroidStore", out URL) && URL != String.Empty) {
                BaseLobbyMode.instance.GetGachaPage().webView.OpenActivityDetail(URL);

            }
        }
	}

}
