/*
 * Decides where each asset is read from and fetches downloadable asset bundles. The source can be
 * Resources, the LocalDatabase tables, built-in bundles in the package's streaming assets, or
 * bundle files cached under persistentDataPath. PreLoadInitMode must run first when bundles are
 * enabled: it reads both bundle lists, and later lookups use them. Scene-specific PreLoad
 * coroutines then turn unit ids, event files and BGM paths into bundle names and add them to
 * multiDownloadQueue. StartMultiDownloadAssetBundle drains that queue with up to multiDownloadNum
 * parallel slots. A cached bundle counts as valid only when CheckAndLoadBundle finds matching
 * server, local and file CRCs. LoadAsset maps an asset path to a bundle through
 * CheckLoadFromAssetBuindle and opens it on demand; busyLoading, busyDownloading and the progress
 * counters are polled by callers.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LitJson;
using ICSharpCode.SharpZipLib.Checksums;

//
// 資源檔管理器
//
public class AssetManager {
	//
	// 資源類別分類
	//
	static public string BuiltInName = "_builtin";	// 資源檔類型為此時, 強制依附在大分類文件裡

	//
	// 變數
	//
	private static AssetManager     instance;
	/// <summary>
	/// Server root URL. PreLoadInitMode appends "table/clientData.zip" to it for the tables and
	/// "update/android/" to it for bundleBaseURL. The constructor clears it.
	/// </summary>
	public  static string           fileBaseURL;		// 本地
	/// <summary>
	/// Prefix for BundleList.json and for every bundle download. PreLoadInitMode sets it only when
	/// bundles are enabled.
	/// </summary>
	public  static string           bundleBaseURL;		// AssetBundle本地Url

	/// <summary>
	/// Key and IV used both to decrypt the cached bundle list in PreLoadInitMode and to encrypt it
	/// in SaveLocalBundleList. Both sides must use the same pair, or the cached list can no longer
	/// be read.
	/// </summary>
	const string BundleListKey = "BUNDLE_LIST_KEY_PLACEHOLDER";
	const string BundleListIv  = "BUNDLE_LIST_IV_PLACEHOLDER";

    HashSet<string>                 notExistedFlags;

	/// <summary>
	/// URL form that WWW needs to read files from the Android package's assets folder; the built-in
	/// bundles are loaded from here.
	/// </summary>
	string streamingAssetPath = "jar:file://" + Application.dataPath + "!/assets/";

	/// <summary>
	/// Folder for downloaded bundle files and the encrypted BundleList.json; the constructor
	/// creates it when missing. GetCacheFilePath refuses names that resolve outside it.
	/// </summary>
	public string cacheAssetPath = Application.persistentDataPath + "/Bundle/";

	/// <summary>
	/// Opened bundles keyed by bundle file name. Dictionary.Add throws on a duplicate key, so every
	/// add is guarded by ContainsKey or by a CRC check that first tests ContainsKey. Unloading goes
	/// through Reset and the Release methods.
	/// </summary>
	private Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

	/// <summary>
	/// List fetched from the server: which bundles exist and the CRC each cached file must have.
	/// </summary>
	BundleList serverBundleList;
	/// <summary>
	/// Server entries that have been downloaded, kept encrypted on disk. After each successful
	/// download the entry is replaced by the server's entry, which is how CheckAndLoadBundle learns
	/// the file is current.
	/// </summary>
	BundleList localBundleList;

	/// <summary>
	/// Read from the SystemConfig key "isUseAssetBundle". When false, every PreLoad returns at once
	/// and LoadAsset reads only from Resources.
	/// </summary>
	bool isUseAssetBundle;

    /// <summary>
    /// True means LoadTXT prefers a LocalDatabase table when one exists and otherwise falls back to
    /// Resources. False means PreLoadInitMode first downloads the table zip and LoadTXT reads only
    /// from LocalDatabase.
    /// </summary>
    bool isLocalStaticData = true;
    /// <summary>
    /// False only while PreLoadInitMode waits for the table zip. During that time GetDLProgress
    /// reports LocalDatabase's progress instead of the bundle counters.
    /// </summary>
    bool isLocalStaticDataReady = true;

	/// <summary>
	/// Cleared at the start of each PreLoad and set when a single-bundle loop goes round again.
	/// GetPreDownloadNumString uses it to switch to the communication-failure text.
	/// </summary>
	bool isRetry;

	/// <summary>
	/// One shared request, reassigned by every non-parallel download (the server list, built-in
	/// bundles, DownloadAssetBundle, streaming-asset loads). Progress readers therefore see
	/// whichever request was started last.
	/// </summary>
	WWW downloader;

	/// <summary>
	/// Pairs waiting for a parallel slot. Each enqueue helper first checks Contains, so a pair
	/// already waiting is not queued twice.
	/// </summary>
	public Queue<BundleList.URLVersionPair> multiDownloadQueue;

	/// <summary>
	/// Slot arrays indexed together: slot i owns multiDownloader[i] and multiBusyDownloading[i].
	/// They are sized when the instance is built, while StartMultiDownloadAssetBundle loops up to
	/// multiDownloadNum, so that number must not grow past the array length afterwards.
	/// </summary>
	public WWW[]     multiDownloader        = new WWW[multiDownloadNum];
	public bool[]    multiBusyDownloading   = new bool[multiDownloadNum];
	public string    strMultiDownloadInfo   = string.Empty;
	public bool      isMultiDownloading     = false;

	/// <summary>
	/// Number of parallel download slots; also the loop bound in StartMultiDownloadAssetBundle.
	/// </summary>
	public static int multiDownloadNum = 5;

    string DebugLog = string.Empty;

    /// <summary>
    /// Denominator for GetDLProgress. It starts at 1 so the ratio is defined before any queue is
    /// measured; StartMultiDownloadAssetBundle sets it to the queue length.
    /// </summary>
    int TotalPreDownloadNum = 1;
    /// <summary>
    /// Counts finished parallel downloads. Bundles that were already valid in the cache return
    /// before this is incremented.
    /// </summary>
    int CurrentPreDownloadNum;

    // Flag for ignored files in PreDLAllAsset.
    [System.Flags]
    public enum PreDLFlag {
        /// <summary>
        /// Single bits that can be combined. For example IgnoreModel | IgnoreCV is 6, and
        /// EnqueueUnitDownload reads it as "queue the image only".
        /// </summary>
        IgnoreImage = (1 << 0),
        IgnoreModel = (1 << 1),
        IgnoreCV = (1 << 2),
    }

    //
    // 是否已載入完成
    //
    bool busyLoading;
	/// <summary>
	/// Set when a single-bundle loop starts DownloadAssetBundle and cleared by AfterDownload. The
	/// loops poll it every 0.05 s to know the file has been written.
	/// </summary>
	bool busyDownloading;
    bool preLoaded; // Flag指示是否已执行过 preload

	/// <summary>
	/// True only when no PreLoad coroutine and no single-bundle download is running.
	/// </summary>
	public bool DoneLoading() {
		return (busyLoading == false && busyDownloading == false);
	}

    public bool Preloaded() {
        return (preLoaded == true);
    }

	/// <summary>
	/// Once the log passes 20 lines it keeps only the last five entries. The result is prefixed
	/// with the shared downloader's percent, so downloader must already exist: a progress of 0.437
	/// shows "43%".
	/// </summary>
	public string GetDebugLog() {
        string[] debugLogArray = DebugLog.Split('\n');
        if (debugLogArray.Length > 20) {
            DebugLog = debugLogArray[debugLogArray.Length - 5]
            + debugLogArray[debugLogArray.Length - 4]
            + debugLogArray[debugLogArray.Length - 3]
            + debugLogArray[debugLogArray.Length - 2]
            + debugLogArray[debugLogArray.Length - 1];
        }
        return (Mathf.FloorToInt (downloader.progress * 100).ToString () + "%\n" + DebugLog);
	}

	/// <summary>
	/// Returns the failure text only when the tables are ready, a download is active (parallel or
	/// shared) and isRetry is set; every other case gives the downloading text.
	/// </summary>
	public string GetPreDownloadNumString() {

		string resCommFail = "通信に失敗しました。通信の状態をお確かめください";
		string resDowning = "ダウンロード中";

		if (string.IsNullOrEmpty(resCommFail)) {
			resCommFail = "通信に失敗しました。通信の状態をお確かめください";
		}
		if (string.IsNullOrEmpty(resDowning)) {
			resDowning = "ダウンロード中";
		}

		if (isLocalStaticDataReady) {
			if (isMultiDownloading == true || downloader != null) {
				if (isRetry == true) {
					return resCommFail;
				}
				return resDowning;
			}
			return resDowning;
		}
		return resDowning;
	}

	// 全部でのダウンロード率
	public string GetDLAllProgressStr() {
		// Rounds down to one decimal place. For example 0.4567 becomes 456.7, is floored to 456
		// and divided by 10, giving "45.6%".
		return (Mathf.Floor(GetDLProgress() * 1000.0f)/10.0f).ToString() + "%";
	}

	/// <summary>
	/// While the table zip is downloading, this reports LocalDatabase's progress. Otherwise it
	/// reports finished over total parallel downloads, for example 3 of 8 gives 0.375. NaN or
	/// infinity becomes 1, and the result is clamped to 0..1.
	/// </summary>
	public float GetDLProgress() {
		float progress = 0.0f;
		if (isLocalStaticDataReady) {
			if (TotalPreDownloadNum == 0) {
				progress = 1.0f;
			} else {
				progress = (float)CurrentPreDownloadNum / (float)TotalPreDownloadNum;
			}
			// With at most one item counted and a shared request present, that request's own
			// progress gives a smoother bar than a 0/1 ratio.
			if (TotalPreDownloadNum <= 1 && downloader != null) {
				progress = downloader.progress;
			}
		} else {
			progress = LocalDatabase.DownloadingProgress;
		}
		if (MiscUtilities.IsInvalidFloat(progress)) {
			progress = 1.0f;
		}
		progress = Mathf.Clamp01(progress);
		return progress;
	}

	// スタティック取得関数
	public static AssetManager GetInstance() {
		if (instance == null)
			instance = new AssetManager();

		return instance;
	}

	/// <summary>
	/// Creates the cache folder before anything reads or writes BundleList.json or bundle files
	/// there.
	/// </summary>
	AssetManager() {
		if (!System.IO.Directory.Exists(cacheAssetPath))
			System.IO.Directory.CreateDirectory(cacheAssetPath);

		Reset();
		ResetMultiDownload();
		fileBaseURL = string.Empty;
		bundleBaseURL = string.Empty;
		isUseAssetBundle = false;
		isLocalStaticData = true;
	}

    //
    // ロード完了フラグリセット
    //
    public void Reset() {
        // Unload(true) also destroys objects already loaded from each bundle, so any asset taken
        // from them becomes invalid. The queue and both bundle lists are left as they are.
        foreach (KeyValuePair<string, AssetBundle> kvp in loadedBundles) {
            if (kvp.Value != null) kvp.Value.Unload(true);
        }
        loadedBundles.Clear ();
        notExistedFlags = new HashSet<string> ();
        preLoaded = false;
    }
	/// <summary>
	/// Replaces the pending queue and frees all slot flags. Slot coroutines already running are not
	/// stopped here.
	/// </summary>
	public void ResetMultiDownload() {
        multiDownloadQueue = new Queue<BundleList.URLVersionPair>();
        multiDownloadQueue.Clear();
		for (int j = 0; j < multiDownloader.Length; j++) {
			multiDownloader[j] = null;
			multiBusyDownloading[j] = false;
		}
	}

	/// <summary>
	/// Sets fileBaseURL only; PreLoadInitMode derives bundleBaseURL from it.
	/// </summary>
	public void SetBundleBaseURL(string url){
		AssetManager.fileBaseURL = url;
	}

	//////////////////////////////////////////////////////////
	// InitMode時のタスク                                   //
	//////////////////////////////////////////////////////////
	public IEnumerator PreLoadInitMode() {
		//
		// Reset
		//
		Reset ();

		// busyLoading stays true until the end of this coroutine, so DoneLoading is false for the
		// whole startup, including the waits below.
		busyLoading = true;
		isRetry = false;

		// Only the exact string "true" enables a setting. A missing key means true for
		// isLocalStaticData but false for isUseAssetBundle further down.
		if (SystemConfig.instance.global.ContainsKey("isLocalStaticData")) {
			if (SystemConfig.instance.global["isLocalStaticData"] == "true") {
				isLocalStaticData = true;
			} else {
				isLocalStaticData = false;
			}
		} else {
			isLocalStaticData = true;
		}

        // The table zip download runs as its own coroutine; this loop checks every 0.05 s and ends
        // only once LocalDatabase reports a local cache.
        if (isLocalStaticData == false) {
            downloader = null;
            isLocalStaticDataReady = false;
            TotalPreDownloadNum = 1;
            CurrentPreDownloadNum = 0;
            CoroutineHub.GetInstance().StartCoroutine(LocalDatabase.InitialDownload(fileBaseURL + "table/clientData.zip"));
            while (true) {
                if (LocalDatabase.HasLocalCache == true) {
                    break;
                }
                yield return new WaitForSeconds(0.05f);
            }
            isLocalStaticDataReady = true;
        }

		if (SystemConfig.instance.global.ContainsKey("isUseAssetBundle")) {
			if (SystemConfig.instance.global["isUseAssetBundle"] == "true") {
				isUseAssetBundle = true;
			} else {
				isUseAssetBundle = false;
			}
		} else {
			isUseAssetBundle = false;
		}
		// With bundles disabled, the counters are reset and the coroutine ends here, so
		// serverBundleList and localBundleList are never set.
		if (isUseAssetBundle) {
			bundleBaseURL = fileBaseURL + "update/android/";
		} else {
			TotalPreDownloadNum = 1;
            CurrentPreDownloadNum = 0;
			busyLoading = false;
			yield break;
		}

		// The cached list is stored encrypted, while the server copy further down is plain JSON.
		if (System.IO.File.Exists(cacheAssetPath + "BundleList.json")) {
			string encodedString = System.IO.File.ReadAllText(cacheAssetPath + "BundleList.json", System.Text.Encoding.UTF8);
            string bundleListJson = DeEncode.Decrypt(encodedString, BundleListKey, BundleListIv);
			localBundleList = JsonMapper.ToObject<BundleList> (bundleListJson);
		} else {
			// On a first run the list starts empty and is written at once. With no local entries,
			// every CheckAndLoadBundle returns false, so everything listed gets downloaded.
			localBundleList = new BundleList ();
			localBundleList.bundles = new List<BundleList.URLVersionPair> ();
			SaveLocalBundleList ();
		}

		// Repeats the request after each failed response until the server list arrives; nothing
		// after this point runs without it.
		while (true) {
			downloader = new WWW (bundleBaseURL + "BundleList.json");
			yield return downloader;
			if (downloader.error == null) {
				serverBundleList = JsonMapper.ToObject<BundleList> (downloader.text);
				break;
			}
			Debug.Log("Download BundleList Failed !");
		}

        // Reset before the parallel phase; StartMultiDownloadAssetBundle sets the real total from
        // the queue.
        TotalPreDownloadNum = 1;
        CurrentPreDownloadNum = 0;

		//
		// Built-in Shaders
		//
		if (!loadedBundles.ContainsKey ("Unit_Builtin.sheenaAssetBundle")) {
			// The built-in bundle comes from the package rather than the server. Each material's
			// shader is looked up again by name so it uses the shader of the running build; a name
			// that cannot be found keeps its old shader and logs a warning.
			downloader = new WWW (streamingAssetPath + "Unit_Builtin.sheenaAssetBundle");
			yield return downloader;
			if(downloader.error == null){
				// Switch material shader
				System.Object[] materials = downloader.assetBundle.LoadAll(typeof(Material));
				foreach( Material m in materials ) {
					string shaderName = m.shader.name;
					Shader newShader = Shader.Find(shaderName);
					if( newShader != null ) {
						m.shader = newShader;
					} else {
						Debug.LogWarning( "unable to refresh shader: " + shaderName + " in material " + m.name);
					}
				}
				// Kept open in loadedBundles so later LoadAsset calls skip reading the file again.
				loadedBundles.Add ("Unit_Builtin.sheenaAssetBundle", downloader.assetBundle); // 待在記憶體節省 I/O
			}else{
				Debug.LogWarning ("Unit_Builtin.sheenaAssetBundle load failed! ok?");
			}
		}

		// Only entries the server marks PreDownload are queued at startup; all others wait for
		// scene-specific PreLoads.
		foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
			if (aBundle.PreDownload) {
				MultiDownloadAssetBundle(aBundle.URL);
			}
		}
			
        // PreLoad ChocolateKit
        EnqueueUnitDownload(3003);

		// Drains the nested coroutine by hand, yielding null for each step. This works because
		// StartMultiDownloadAssetBundle only yields null. With onlyCheck true, bundles are checked
		// and downloaded but not opened.
		IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
		while (e.MoveNext()) {
			yield return null;
		}

		// Runs after every queued download has finished.
		Resources.UnloadUnusedAssets();
		busyLoading = false;
	}

	//for MultiDownload
	public void AfterDownload(AssetBundle newAssetBundle) {
		// The bundle made from the WWW is dropped because CheckAndLoadBundle reopens the cached
		// file. busyDownloading is cleared even when the download failed and null arrives, which
		// releases the waiting loop so it can check and retry.
		if (newAssetBundle != null) {
			newAssetBundle.Unload (true);
		}
		Debug.LogWarning("AfterDownload busyDownloading = false");
		busyDownloading = false;
	}

	//////////////////////////////////////////////////////////
	// 以下各ロビー単位でのタスク                               //
	//////////////////////////////////////////////////////////
	
	//
	// すべてのロビーで共通して常にロードするAsset群
	//
	public IEnumerator PreLoadLobbyMode() {
		// With bundles disabled there is nothing to fetch; busyLoading is cleared so DoneLoading
		// turns true.
		if(isUseAssetBundle == false) {
			busyLoading = false;
			yield break;
		}

		busyLoading = true;
		isRetry = false;
        
		// The flag is set before any work starts, so the queueing below runs once per process even
		// if this coroutine is entered again. Later calls only unload unused assets.
		if (BaseLobbyMode.isPreloaded == false) {
			BaseLobbyMode.isPreloaded = true;

            // Every recruitable unit except the main unit gets only its image queued.
            UnitDataObject[] uData = ClientData.GetUnitDataList();
            for (int i = 0; i < uData.Length; i++) {
                if (!ClientData.IsRecruitableUnitID(uData[i].id)) { continue; }
                if (UnitDataObject.IsMyMainUnit(uData[i].id)) { continue; }

                this.EnqueueUnitDownload(uData[i].id, (int)(PreDLFlag.IgnoreModel | PreDLFlag.IgnoreCV));
            }

            // A HashSet removes duplicate owned ids. For each owned unit this queues model and CV,
            // the gift events _g1 to _g7 (not for the main unit), and the image of its promotion
            // target when that target is not owned itself.
            HashSet<int> ids = new HashSet<int>();
			foreach(UnitLibraryObj ulo in ClientData.instance.UserData.unitsLibrary){
				ids.Add(ulo.id);
			}
			foreach(int id in ids){
				// unitmodel & CV
				EnqueueUnitDownload(id, (int)PreDLFlag.IgnoreImage);

				// preload each events in unit gift
				if (!UnitDataObject.IsMyMainUnit(id)) {
					for (int j = 1; j <= 7; j++) {
						MultiDownloadAllInEvent("Event/Gacha/" + id + "_g" + j + ".txt", onlyCheck: false);
					}
				}

				UnitPromotionObject upo = ClientData.GetPromotionObject(id);
				if (upo != null && !ids.Contains (upo.promote)) {
					EnqueueUnitDownload(upo.promote, (int)(PreDLFlag.IgnoreModel | PreDLFlag.IgnoreCV));
				}
			}

			MultiDownloadUnitImage(2048); // プロモボタン
            MultiDownloadUnitImage(2019); // オファーウィンドウ
			MultiDownloadUnitImage(3000); // Herbie
            MultiDownloadUnitImage(3024); // 自慢ラバ
            MultiDownloadUnitImage(3025); // チョタ

			// The lobby BGM bundle and every server bundle whose name starts with extAnim,
			// extAtlas, extFX or extWeapon.
			MultiDownloadAssetBundle("BGMS_SystemLobby.sheenaAssetBundle");
			MultiDownloadExtAnims();
			MultiDownloadExtAtlas();
			MultiDownloadExtVFXs();
			MultiDownloadExtWeapons();
			
			
			// 設備: 場所に合わせて読み込む
			string lobbyGOPath = ClientData.instance.UserData.lobbyGOPath;
			// A name taken from lobbyGOPath is queued only when it matches a server entry;
			// otherwise MultiDownloadAssetBundle just warns.
			if(!string.IsNullOrEmpty(lobbyGOPath)){
				int idx = lobbyGOPath.IndexOf("/");
				if(idx > 0){
					lobbyGOPath = lobbyGOPath.Substring(0, idx-1);
				}
				MultiDownloadAssetBundle(lobbyGOPath);
			}

            // A negative count is read as "skills not loaded yet", and GetSkill(0) is called
            // before the loop reads the count again.
            if (Skill.GetSkillCount() < 0) {
                Skill.GetSkill(0); // skill 全ロード
            }
            // Queues the bundle for each skill's song. GetBGMBundleName gives an empty name for
            // paths outside "BGM/", and empty names are dropped when queued.
            for (int i = 0; i < Skill.GetSkillCount(); i++) {
                Skill s = Skill.GetSkill(i);
                if (string.IsNullOrEmpty(s.SongBGMName)) { continue; }
                string bgmBundleName = GetBGMBundleName(s.SongBGMName);

                MultiDownloadAssetBundle(bgmBundleName);
            }
			
			// Same hand-driven drain as in PreLoadInitMode; only runs on the first pass through
			// this method.
			IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
			while (e.MoveNext()) {
				yield return null;
			}
		}		

		Resources.UnloadUnusedAssets();

		busyLoading = false;
	}

	//
	// ガチャに必要なAssetのロード
	//
	public IEnumerator PreLoadUnits(List<int> unitIDs) {
		// Same early exit as the other PreLoads.
		if (isUseAssetBundle == false) {
			busyLoading = false;
			yield break;
		}

		// busyDownloading is cleared too, so a stale flag from an earlier single-bundle load
		// cannot keep DoneLoading false.
		busyLoading = true;
		isRetry = false;
		Debug.LogWarning("PreLoadUnits busyDownloading = false");
		busyDownloading = false;

        TotalPreDownloadNum++;

        // preload unit image -> unit model -> CV
        List<int> alreadyScanEnemyUnitID = new List<int> ();
		// Duplicate ids are skipped, and each remaining unit gets its image, model and CV queued
		// in that order.
		foreach(int id in unitIDs){
			if(alreadyScanEnemyUnitID.Contains(id)){ continue; }
			alreadyScanEnemyUnitID.Add(id);

			EnqueueUnitDownload(id);
		}

		IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
		while (e.MoveNext()) {
			yield return null;
		}

		busyLoading = false;
	}

	/// <summary>
	/// Ids of zero or below, and ids with no unit data, queue nothing. The model number stays 0 for
	/// the main unit or when udo.model is not numeric; a parse error is only logged.
	/// </summary>
	public void EnqueueUnitDownload(int unitID, int ignoreFlag = 0) {
		if (unitID <= 0) return;

		UnitDataObject udo = ClientData.GetUnitData(unitID);
		if (udo == null) { return; }

		int unitAssetBundleNumber = 0;
		if (!UnitDataObject.IsMyMainUnit(unitID)) {
			try {
				unitAssetBundleNumber = int.Parse(udo.model);
			} catch (System.Exception e) {
				Debug.LogError(e.Message);
			}
		}

        // Each part is queued unless its bit is set in ignoreFlag. For example flag 1 skips the
        // image and still queues model and CV.
        if (!MiscUtilities.BitFlagAnd(ignoreFlag, (int)PreDLFlag.IgnoreImage)) {
            MultiDownloadUnitImage (udo.image);
        }
        if (!MiscUtilities.BitFlagAnd(ignoreFlag, (int)PreDLFlag.IgnoreModel)) {
            MultiDownloadUnitModel (unitAssetBundleNumber);
        }
        if (!MiscUtilities.BitFlagAnd(ignoreFlag, (int)PreDLFlag.IgnoreCV)) {
            MultiDownloadUnitCV (udo.CV);
        }
	}

    //
    // ステージ時のみ必要なユニットアセットロード
    //
    public IEnumerator PreLoadStageMode() {
		// Stage loading needs the current quest; without bundles or without a quest, the coroutine
		// returns with busyLoading cleared.
		if (isUseAssetBundle == false) {
			busyLoading = false;
			yield break;
		}

        if (SceneController.GetInstance().quest == null) {
            Debug.Log("PreLoadStageMode - quest is null");
            busyLoading = false;
            yield break;
        }

		busyLoading = true;
		isRetry = false;

		Debug.LogWarning ("PreLoadStageMode busyDownloading = false");
		busyDownloading = false;
		// Counters reset to 0 of 1 before queueing, so the bar does not show a ratio left over
		// from an earlier load.
		CurrentPreDownloadNum = 0;
        TotalPreDownloadNum = 1;

        // Each quest event's script is scanned for its BGM and face images.
        for (int i = 0; i < SceneController.GetInstance().quest.events.Count; i++) {
            MultiDownloadAllInEvent("Event/" + SceneController.GetInstance().quest.events[i].eventID + ".txt", onlyCheck: false);
        }

		// クエストBGMの load
		MultiDownloadAssetBundle("BGMS_SystemStage.sheenaAssetBundle");
		// The quest's own BGM goes through MultiDownloadBGM, so a bare name becomes "BGM/name" and
		// maps to "BGM_name.sheenaAssetBundle".
		if (!string.IsNullOrEmpty (SceneController.GetInstance ().quest.BGM)) {
			MultiDownloadBGM("BGM/" + SceneController.GetInstance().quest.BGM);
		}

        // preload unit image -> unit model -> CV
        HashSet<int> preloadUnitIDs = new HashSet<int>();

        // The return in this lambda only skips the current enemy. A HashSet gathers ids from every
        // source below, so a unit listed twice is queued once.
        SceneController.GetInstance().quest.enemys.ForEach((us) => {
            if (UnitDataObject.IsMyMainUnit(us.id)) {
                Debug.LogWarning("Cannot use main unit as enemy!");
                return;
            }
            preloadUnitIDs.Add(us.id);
            return;
        });

        // ロード済みの続きならコレ参照
        // ChocolateKitは例外的にアリが、キャラ画像はnullいから問題なし
        // ほかにもConquestの基地にいるキャラとかも例外的にアリだが本筋と無関係なので無視
        if (SceneController.GetInstance().loadedStageSaveData != null) {
            // When resuming saved stage data, both living and dead units from the save replace the
            // team and quest allies as the unit source.
            foreach (UnitSaveData usd in SceneController.GetInstance().loadedStageSaveData.Units) {
                preloadUnitIDs.Add(usd.ID);
            }
            foreach (UnitSaveData usd in SceneController.GetInstance().loadedStageSaveData.DeadUnits) {
                preloadUnitIDs.Add(usd.ID);
            }
        } else {
            // Outside the tutorial the player's current team is added.
            if (!GlobalStates.tutorial && ClientData.instance.UserData != null) {
                List<int> team = ClientData.instance.UserData.GetTeamList(-1);
                if (team != null) {
                    foreach (int teamID in team) {
                        preloadUnitIDs.Add(teamID);
                    }
                }
            }
            for (int i = 0; i < SceneController.GetInstance().quest.allies.Count; i++) {
                int aid = SceneController.GetInstance().quest.allies[i].id;
                // Negative ally ids are placeholders that are filled in elsewhere, so they have no
                // assets to queue here.
                if (aid < 0) { continue; } // -1 は loadXUserData用. -2は待機場でセット

                preloadUnitIDs.Add(aid);
            }
        }

        // For summon skills, Power is read as the unit id that gets summoned, so that unit's
        // assets are queued too.
        for (int i = 0; i < Skill.GetSkillCount(); i++) {
            Skill s = Skill.GetSkill(i);

            if (s.skillType != Skill.Type.Summon) { continue; }
            preloadUnitIDs.Add(s.Power);
        }

        // The ally user's leader is queued whether or not saved data is in use.
        if (ClientData.instance.allyUserCache != null) {
            UnitObject allyLeader = ClientData.instance.allyUserCache.GetLeader();
            if (allyLeader != null) {
                preloadUnitIDs.Add(allyLeader.id);
            }
        }

        // Every collected unit gets image, model and CV queued.
        foreach (int id in preloadUnitIDs) {
            EnqueueUnitDownload(id);
        }

		//
		// 特殊用途
		//
		if (!loadedBundles.ContainsKey ("Tiles_Builtin.sheenaAssetBundle")) {
			// Same built-in load and shader rebinding as the unit built-in bundle in
			// PreLoadInitMode, here for tiles; it is skipped once the bundle is open.
			downloader = new WWW (streamingAssetPath + "Tiles_Builtin.sheenaAssetBundle");
			yield return downloader;
			if(downloader.error == null){
				// Switch material shader
				System.Object[] materials = downloader.assetBundle.LoadAll(typeof(Material));
				foreach( Material m in materials ) {
					string shaderName = m.shader.name;
					Shader newShader = Shader.Find(shaderName);
					if( newShader != null ) {
						m.shader = newShader;
					} else {
						Debug.LogWarning( "unable to refresh shader: " + shaderName + " in material " + m.name);
					}
				}
				loadedBundles.Add ("Tiles_Builtin.sheenaAssetBundle", downloader.assetBundle); // 待在記憶體節省 I/O
			}else{
				Debug.LogWarning ("Tiles_Builtin.sheenaAssetBundle load failed! ok?");
			}
		}
			
        // Tile
        string tileAssetBundleName = "Tiles_" + SceneController.GetInstance().quest.theme + ".sheenaAssetBundle";
		MultiDownloadAssetBundle(tileAssetBundleName); // persistentDataPathに保存するから必要

        // Event（会話シーン）
        string eventBGAssetBundleName = "Event_BG.sheenaAssetBundle";
		// The event and battle background bundles are always queued for a stage;
		// CheckLoadFromAssetBuindle maps "UI/BG" and "UI/BAT_BG" paths to these names.
		MultiDownloadAssetBundle(eventBGAssetBundleName);

        // （戦闘シーン）
        string questBGAssetBundleName = "Quest_BG.sheenaAssetBundle";
		MultiDownloadAssetBundle(questBGAssetBundleName);

		MultiDownloadExtAnims();
		MultiDownloadExtAtlas();
		MultiDownloadExtVFXs();
		MultiDownloadExtWeapons();
		
		// Everything queued since the start of this coroutine is downloaded here.
		IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
		while (e.MoveNext()) {
			yield return null;
		}
		
		busyLoading = false;
	}
	
	/// <summary>
	/// Queues the target unit's assets and the next gift event script for it.
	/// </summary>
	public IEnumerator PreLoadLottery(int targetUnitID) {
		if (isUseAssetBundle == false) {
			busyLoading = false;
			yield break;
		}
		
		busyLoading = true;
		isRetry = false;
		
		EnqueueUnitDownload(targetUnitID);
		
		UnitObject target = ClientData.instance.UserData.units.Find ((UnitObject uo) => {
			return (uo.id == targetUnitID);
		});
		// For an owned unit the next event is _g(limit + 1); for example limit 2 gives
		// "Gacha/<id>_g3".
		string filePath = (target != null) ? "Gacha/" + targetUnitID + "_g" + (target.limit + 1) : string.Empty;
		MultiDownloadAllInEvent("Event/" + filePath + ".txt", onlyCheck: false);
		
		IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
		while (e.MoveNext()) {
			yield return null;
		}
		
		busyLoading = false;
	}

    /// <summary>
    /// Queues only the image of the first team member of each post. Each post's team must have at
    /// least one entry, since team[0] is read without a check.
    /// </summary>
    public IEnumerator PreLoadSNSPanel(SNSPanel snsPanel) {
        if (isUseAssetBundle == false) {
            busyLoading = false;
            yield break;
        }

        busyLoading = true;
        isRetry = false;

        List<int> alreadyScanUnitID = new List<int> ();
        // The List-based duplicate check makes each unit id produce one enqueue call.
        for (int i = 0; i < snsPanel.PostCache.Length; i++) {
            int targetUnitID = snsPanel.PostCache[i].team[0];

            if (alreadyScanUnitID.Contains (targetUnitID)){ continue; }
            alreadyScanUnitID.Add (targetUnitID);

            EnqueueUnitDownload(targetUnitID, (int)(PreDLFlag.IgnoreModel | PreDLFlag.IgnoreCV));
        }

        IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
        while (e.MoveNext()) {
            yield return null;
        }

        busyLoading = false;
    }

	/// <summary>
	/// Same image-only queueing as the SNS panel, for a plain id list; a HashSet removes
	/// duplicates.
	/// </summary>
	public IEnumerator PreLoadUnitImages(List<int> ids) {
		if (isUseAssetBundle == false) {
			busyLoading = false;
			yield break;
		}
		
		busyLoading = true;
		isRetry = false;
		
		HashSet<int> alreadyScanUnitID = new HashSet<int> ();
		for (int i = 0; i < ids.Count; i++) {
			int targetUnitID = ids[i];
			
			if (alreadyScanUnitID.Contains (targetUnitID)){ continue; }
			EnqueueUnitDownload(targetUnitID, (int)(PreDLFlag.IgnoreModel | PreDLFlag.IgnoreCV));
			alreadyScanUnitID.Add (targetUnitID);
		}
		
		IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
		while (e.MoveNext()) {
			yield return null;
		}
		
		busyLoading = false;
	}

    /// <summary>
    /// Image of the first team member of each chat post; every post's team must be non-empty.
    /// </summary>
    public IEnumerator PreLoadSNSChatRoom(ChatPostObject[] PostCache) {
        if (isUseAssetBundle == false) {
            busyLoading = false;
            yield break;
        }
        
        busyLoading = true;
        isRetry = false;
        
        List<int> alreadyScanUnitID = new List<int> ();
        for (int i = 0; i < PostCache.Length; i++) {
            int targetUnitID = PostCache[i].team[0];
            
            if (alreadyScanUnitID.Contains (targetUnitID)){ continue; }
            EnqueueUnitDownload(targetUnitID, (int)(PreDLFlag.IgnoreModel | PreDLFlag.IgnoreCV));
            alreadyScanUnitID.Add (targetUnitID);
        }
        
        IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
        while (e.MoveNext()) {
            yield return null;
        }
        
        busyLoading = false;
    }

    /// <summary>
    /// Same image-only queueing for guild board messages; every message's team must be non-empty.
    /// </summary>
    public IEnumerator PreLoadKnightsChatRoom(List<GuildBoardMessage> PostCache) {
        if (isUseAssetBundle == false) {
            busyLoading = false;
            yield break;
        }
        
        busyLoading = true;
        isRetry = false;
        
        List<int> alreadyScanUnitID = new List<int> ();
        for (int i = 0; i < PostCache.Count; i++) {
            int targetUnitID = PostCache[i].team[0];
            
            if (alreadyScanUnitID.Contains (targetUnitID)){ continue; }
            EnqueueUnitDownload(targetUnitID, (int)(PreDLFlag.IgnoreModel | PreDLFlag.IgnoreCV));
            alreadyScanUnitID.Add (targetUnitID);
        }
        
        IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
        while (e.MoveNext()) {
            yield return null;
        }
        
        busyLoading = false;
    }

    /// <summary>
    /// Users whose team is null or empty are skipped; otherwise the leader's image is queued once
    /// per distinct id.
    /// </summary>
    public IEnumerator PreLoadFetchUserImage(UserDataObject[] userDataObject) {
        if (isUseAssetBundle == false) {
            busyLoading = false;
            yield break;
        }
        
        busyLoading = true;
        isRetry = false;
        
        List<int> alreadyScanUnitID = new List<int> ();
        for (int i = 0; i < userDataObject.Length; i++) {

            List<int> team = userDataObject[i].GetTeamList(-1);
            if (team == null || team.Count <= 0) { continue; }
                
            int targetUnitID = team[0];
            
            if (alreadyScanUnitID.Contains (targetUnitID)){ continue; }
            alreadyScanUnitID.Add (targetUnitID);
            EnqueueUnitDownload(targetUnitID, (int)(PreDLFlag.IgnoreModel | PreDLFlag.IgnoreCV));

        }
        
        IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
        while (e.MoveNext()) {
            yield return null;
        }
        
        busyLoading = false;
    }

    public IEnumerator PreLoadRecevieAllGifts(GiftPanel giftPanel) {
        if (isUseAssetBundle == false) {
            busyLoading = false;
            yield break;
        }

        // Both collections must be present, or nothing is queued and busyLoading is cleared.
        if (giftPanel.limitCount == null || giftPanel.unitQueue == null) {
            busyLoading = false;
            yield break;
        }

        busyLoading = true;
        isRetry = false;
        
        List<string> filePaths = new List<string>();
        foreach (int unitID in giftPanel.unitQueue) {
            // Every id in unitQueue must have a key in limitCount, since the indexer throws when
            // the key is missing.
            int limitcount = giftPanel.limitCount[unitID];
            for (int i = 0; i < limitcount; i++) {
                // The gift event number counts down from limit+1, one per limit step received. For
                // example, limit 5 and count 2 give _g6 and _g5. Ids that are not owned units are
                // skipped, as in the overload below.
                UnitObject uo = ClientData.instance.GetUnit(unitID);
                if (uo != null) {
                    filePaths.Add(unitID + "_g" + (uo.limit - i + 1));
                } else {
                    Debug.Log("Weapon in Giftbox");
                }
            }
        }
        // Event scripts are queued before unit assets, so their BGM and face images come first in
        // the queue.
        for (int i = 0; i < filePaths.Count; i++) {
            MultiDownloadAllInEvent("Event/Gacha/" + filePaths[i] + ".txt", onlyCheck: false);
        }

        // Each distinct queued unit also gets image, model and CV.
        List<int> alreadyScanUnitID = new List<int>();
        foreach (int unitID in giftPanel.unitQueue) {
            if (alreadyScanUnitID.Contains(unitID)) { continue; }
            alreadyScanUnitID.Add(unitID);
            
            EnqueueUnitDownload(unitID);
        }

        IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
        while (e.MoveNext()) {
            yield return null;
        }

        busyLoading = false;
    }

    /// <summary>
    /// Same as the GiftPanel overload, taking the limit counts and unit queue directly.
    /// </summary>
    public IEnumerator PreLoadRecevieAllGifts(Dictionary<int, int> limitCount, List<int> unitQueue) {
        if (isUseAssetBundle == false) {
            busyLoading = false;
            yield break;
        }

        // Either collection missing ends the coroutine with nothing queued.
        if (limitCount == null || unitQueue == null) {
            busyLoading = false;
            yield break;
        }

        busyLoading = true;
        isRetry = false;
        
        List<string> filePaths = new List<string>();
        foreach (int unitID in unitQueue) {
            // As in the other overload, each queued id needs an entry in limitCount.
            int limitcount = limitCount[unitID];
            for (int i = 0; i < limitcount; i++) {
                UnitObject uo = ClientData.instance.GetUnit(unitID);
                if (uo != null) {
                    filePaths.Add(unitID + "_g" + (uo.limit - i + 1));
                } else {
                    Debug.Log("Weapon in Giftbox");
                }
            }
        }
        for (int i = 0; i < filePaths.Count; i++) {
            MultiDownloadAllInEvent("Event/Gacha/" + filePaths[i] + ".txt", onlyCheck: false);
        }

        List<int> alreadyScanUnitID = new List<int>();
        foreach (int unitID in unitQueue) {
            if (alreadyScanUnitID.Contains(unitID)) { continue; }
            alreadyScanUnitID.Add(unitID);
            
            EnqueueUnitDownload(unitID);
        }

        IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
        while (e.MoveNext()) {
            yield return null;
        }

        busyLoading = false;
    }

    /// <summary>
    /// The unit must be owned, since GetUnit's result is read for its limit without a null check;
    /// the event queued is _g(limit + 1).
    /// </summary>
    public IEnumerator PreLoadRecevieGift(int unitID) {
        if (isUseAssetBundle == false) {
            busyLoading = false;
            yield break;
        }

        busyLoading = true;
        isRetry = false;

        EnqueueUnitDownload(unitID);

        MultiDownloadAllInEvent("Event/Gacha/" + unitID + "_g" + (ClientData.instance.GetUnit(unitID).limit + 1) + ".txt", onlyCheck: false);

        IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
        while (e.MoveNext()) {
            yield return null;
        }

        busyLoading = false;
    }

    /// <summary>
    /// Only queued events of type "cutscene" need assets; their param is the script name under
    /// "Event/".
    /// </summary>
    public IEnumerator PreLoadRunEvent() {
        if (isUseAssetBundle == false) {
            busyLoading = false;
            yield break;
        }

        busyLoading = true;
        isRetry = false;

        foreach (EventQueueObject eventObj in ClientData.instance.UserData.eventQueue) {
            switch (eventObj.type) {
                case "cutscene":
                    MultiDownloadAllInEvent("Event/" + eventObj.param + ".txt", onlyCheck: false);
                    break;
                default:
                    break;
            }
        }

        IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
        while (e.MoveNext()) {
            yield return null;
        }

        busyLoading = false;
    }

	/// <summary>
	/// Loads one bundle on its own without the parallel slots. It checks the cache, starts
	/// DownloadAssetBundle if the name is on the server list, waits for AfterDownload and checks
	/// again, repeating on CRC failure. A name not on the list, or a bundle that validates, ends
	/// the loop.
	/// </summary>
	private IEnumerator PreLoadUnitImage(int targetUnitID, bool onlyCheck = false) {
		while (true) {
			// preload unit image
            if (UnitDataObject.IsMyMainUnit(targetUnitID)) break;

			// When the unit id has no data, the id itself is used as the image number.
			UnitDataObject udo = ClientData.GetUnitData(targetUnitID);
			int unitAssetBundleNumber = 2000; // 适用于没有记录的unit_image
			if (udo == null) {
                Debug.LogWarning ("No Unit : "+targetUnitID);
                unitAssetBundleNumber = targetUnitID;
			} else {
				unitAssetBundleNumber = udo.image;
			}

			string imageAssetBundleName = GetUnitImageAssetBundleName (unitAssetBundleNumber);

			// check
			if (CheckAndLoadBundle (imageAssetBundleName, onlyCheck)) {
				break;
			}
			
			// find
			bool isFounded = false;
			foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
				if (aBundle.URL.CompareTo (imageAssetBundleName) == 0) {
					CoroutineHub.GetInstance ().StartCoroutine (DownloadAssetBundle (aBundle.URL, AfterDownload));
					isFounded = true;
					busyDownloading = true;
					break;
				}
			}
			
			// not found
			if (isFounded == false) {
				Debug.LogWarning("No image asset bundle in the *List* : " + imageAssetBundleName);
				break;
			}
			
			// wait complete
			while (true) {
				// Polls every 0.05 s until AfterDownload clears busyDownloading.
				yield return new WaitForSeconds(0.05f);
				if(busyDownloading == false){
					break;
				}
			}

			// check
			if (CheckAndLoadBundle (imageAssetBundleName, onlyCheck)) {
				break;
			}

			// retry
			Debug.Log("Retry!");
			// Goes round again and downloads the same bundle; there is no attempt limit, so a file
			// that never validates keeps retrying.
			isRetry = true;
		}
	}

    /// <summary>
    /// Same single-bundle loop for the unit's model. Unlike EnqueueUnitDownload, int.Parse here is
    /// not wrapped, so a non-numeric model value throws out of the coroutine.
    /// </summary>
    private IEnumerator PreLoadUnitModel(int targetUnitID, bool onlyCheck = false) {
		while (true) {
			// preload unit model
			if (UnitDataObject.IsMyMainUnit(targetUnitID)) break;
			
			UnitDataObject udo = ClientData.GetUnitData(targetUnitID);
			if (udo == null) { break; }
			int unitAssetBundleNumber = int.Parse(udo.model);
			string unitAssetBundleName = GetUnitModelAssetBundleName (unitAssetBundleNumber);
			
			// check
			if (CheckAndLoadBundle (unitAssetBundleName, onlyCheck)) {
				break;
			}
			
			// find
			bool isFounded = false;
			foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
				if (aBundle.URL.CompareTo (unitAssetBundleName) == 0) {
					CoroutineHub.GetInstance ().StartCoroutine (DownloadAssetBundle (aBundle.URL, AfterDownload));
					isFounded = true;
					busyDownloading = true;
					break;
				}
			}
			
			// not found
			if (isFounded == false) {
				Debug.LogError("No unit asset bundle in the *List* : " + unitAssetBundleName);
				break;
			}
			
			// wait complete
			while (true) {
				yield return new WaitForSeconds(0.05f);
				if(busyDownloading == false){
					break;
				}
			}
			
			// check
			if (CheckAndLoadBundle (unitAssetBundleName, onlyCheck)) {
				break;
			}
			
			// retry
			Debug.Log("Retry!");
			isRetry = true;
		}
	}

	/// <summary>
	/// Same single-bundle loop for the unit's voice bundle, found through udo.CV.
	/// </summary>
	private IEnumerator PreLoadUnitCV(int targetUnitID, bool onlyCheck = false) {
		while (true) {
			// preload unit CV
            if (UnitDataObject.IsMyMainUnit(targetUnitID)) break;

			UnitDataObject udo = ClientData.GetUnitData(targetUnitID);
			if (udo == null) { break; }
			int unitAssetBundleNumber = udo.CV;
			string unitAssetBundleName = GetUnitCVAssetBundleName(unitAssetBundleNumber);
			
			// check abandle
			if (CheckAndLoadBundle (unitAssetBundleName, onlyCheck)) {
				break;
			}
			
			// find
			bool isFounded = false;
			foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
				if (aBundle.URL.CompareTo (unitAssetBundleName) == 0) {
					CoroutineHub.GetInstance ().StartCoroutine (DownloadAssetBundle (aBundle.URL, AfterDownload));
					isFounded = true;
					busyDownloading = true;
					break;
				}
			}
			
			// not found
			if (isFounded == false) {
				Debug.LogError("No unit asset bundle in the *List* : " + unitAssetBundleName);
				break;
			}
			
			// wait complete
			while (true) {
				yield return new WaitForSeconds(0.05f);
				if(busyDownloading == false){
					break;
				}
			}
			
			// check
			if (CheckAndLoadBundle (unitAssetBundleName, onlyCheck)) {
				break;
			}
			
			// retry
			Debug.Log("Retry!");
			isRetry = true;
		}
	}

    /// <summary>
    /// Single-bundle loop for music. The name follows the folder depth below; the first segment
    /// itself is not checked.
    /// </summary>
    public IEnumerator PreLoadBGM(string bgmFileName, bool onlyCheck = false) {
        if (isUseAssetBundle == false) { yield break; }

        // Splitting on either slash and dropping empty parts turns "BGM//title" into two segments,
        // just like "BGM/title".
        char[] delimiters = { '/', '\\' };
        string[] directoryName = bgmFileName.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
        if (directoryName.Length <= 1) {
            Debug.LogError("PreLoadBGM : " + bgmFileName + " <- What's this?!");
            yield break;
        }

        while (true) {
            // construct assetbundle name
            string unitAssetBundleName = string.Empty;
            // Two segments name a single track: "BGM/title" becomes "BGM_title.sheenaAssetBundle".
            // Deeper paths use the set bundle: "BGM/Set/track" becomes
            // "BGMS_Set.sheenaAssetBundle".
            if (directoryName.Length == 2) {
                unitAssetBundleName = "BGM_" + directoryName[1] + ".sheenaAssetBundle";
            } else {
                unitAssetBundleName = "BGMS_" + directoryName[1] + ".sheenaAssetBundle";
            }

            // check
            if (CheckAndLoadBundle(unitAssetBundleName, onlyCheck)) {
                break;
            }

            bool isFounded = false;
            foreach (BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
                if (aBundle.URL.CompareTo(unitAssetBundleName) == 0) {
                    CoroutineHub.GetInstance().StartCoroutine(DownloadAssetBundle(aBundle.URL, AfterDownload));
                    isFounded = true;
                    busyDownloading = true;
                    break;
                }
            }

            // not found
            if (isFounded == false) {
                Debug.LogError("No unit asset bundle in the *List* : " + unitAssetBundleName);
                break;
            }

            // wait complete
            while (true) {
                yield return new WaitForSeconds(0.05f);
                if (busyDownloading == false) {
                    break;
                }
            }

            // check
            if (CheckAndLoadBundle(unitAssetBundleName, onlyCheck)) {
                break;
            }

            // retry
            Debug.Log("Retry!");
            isRetry = true;
        }
    }

    /// <summary>
    /// Progress of PreLoadAllInEvent from 0 to 1, for callers to poll.
    /// </summary>
    public float PreLoadAllInEventProgress = 0;
    /// <summary>
    /// PreLoad 中の Assetの読み込み
    /// </summary>
    public IEnumerator PreLoadAllInEvent(string eventFileName, bool onlyCheck = false) {
        // The script is read through LoadAsset, so with bundles enabled an "Event/..." path is
        // read from the Event bundle.
        PreLoadAllInEventProgress = 0f;

        TextAsset temp = GetInstance().LoadAsset(eventFileName) as TextAsset;
        EventNode[] EventQueue = null;
        if (temp != null) {
            EventQueue = JsonMapper.ToObject<EventNode[]>(temp.text);
        }

        if (EventQueue != null) {
            List<int> alreadyScanAssetBundleNumber = new List<int>();
            // Progress steps are 1/n of the node count. With 4 nodes the values are 0, 0.25, 0.5
            // and 0.75, then 1 at the end. An empty array never enters the loop, so the division
            // by zero is never used.
            float one = 1.0f / EventQueue.Length;
            for (int i = 0; i < EventQueue.Length; i++) {
                // BGM
                if (!string.IsNullOrEmpty(EventQueue[i].music)) {
                    IEnumerator e = PreLoadBGM("BGM/" + EventQueue[i].music, onlyCheck: false);
                    while (e.MoveNext()) {
                        yield return null;
                    }
                }

                // unit image
                if (alreadyScanAssetBundleNumber.Contains(EventQueue[i].faceID)) {
                    // A face already handled skips the rest of this step, including the progress
                    // update.
                    continue;
                }
                // Only faces numbered 2000 or more are treated as unit images to load.
                if (EventQueue[i].faceID >= 2000) {
                    IEnumerator e = PreLoadUnitImage(EventQueue[i].faceID, onlyCheck: false);
                    while (e.MoveNext()) {
                        yield return null;
                    }
                }
                alreadyScanAssetBundleNumber.Add(EventQueue[i].faceID);

                PreLoadAllInEventProgress = one * i;
            }
        }

        // Also reached when the script is missing or empty, so waiting callers always see
        // completion.
        PreLoadAllInEventProgress = 1f;
    }

    /// <summary>
    /// Queue-only counterpart of PreLoadAllInEvent: reads the event script and queues its music and
    /// face images for the parallel downloader.
    /// </summary>
    public void MultiDownloadAllInEvent(string eventFileName, bool onlyCheck = false) {
        // try file exist to queue
        TextAsset temp = GetInstance().LoadAsset(eventFileName) as TextAsset;
        EventNode[] EventQueue = null;
        if (temp != null) {
            // Bad JSON is logged and nothing from this script is queued.
            try {
                EventQueue = JsonMapper.ToObject<EventNode[]>(temp.text);
            } catch (System.Exception e) {
                Debug.LogError("Bad data in " + eventFileName);
                Debug.LogError(e.Message);
                return;
            }
        }

        // queuing each bundle
        if (EventQueue != null) {
            // Music is queued for every node that has some, relying on the queue's duplicate
            // check. Face images are queued once per faceID, and only from 2000 up.
            List<int> alreadyScanAssetBundleNumber = new List<int>();
            for (int i = 0; i < EventQueue.Length; i++) {
                // BGM
                if (!string.IsNullOrEmpty(EventQueue[i].music)) {
                    MultiDownloadBGM("BGM/" + EventQueue[i].music);
                }

                // unit image
                if (alreadyScanAssetBundleNumber.Contains(EventQueue[i].faceID)) {
                    continue;
                }
                if (EventQueue[i].faceID >= 2000) {
                    MultiDownloadUnitImage(EventQueue[i].faceID);
                }
                alreadyScanAssetBundleNumber.Add(EventQueue[i].faceID);
            }
        }
    }

    /// <summary>
    /// Generic form of the single-bundle loop for any bundle name; same check, find, wait, check
    /// and retry steps as PreLoadUnitImage.
    /// </summary>
    private IEnumerator PreLoadAssetBundle(string bundleName, bool onlyCheck = false) {
        while (true) {
            // check
            if (CheckAndLoadBundle(bundleName, onlyCheck)) {
                break;
            }

            // find
            bool isFounded = false;
            foreach (BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
                if (aBundle.URL.CompareTo(bundleName) == 0) {
                    CoroutineHub.GetInstance().StartCoroutine(DownloadAssetBundle(aBundle.URL, AfterDownload));
                    isFounded = true;
                    busyDownloading = true;
                    break;
                }
            }

            // not found
            if (isFounded == false) {
                Debug.LogError("No tile asset bundle in the *List* : " + bundleName);
                break;
            }

            // wait complete
            while (true) {
                yield return new WaitForSeconds(0.05f);
                if (busyDownloading == false) {
                    break;
                }
            }

            // check
            if (CheckAndLoadBundle(bundleName, onlyCheck)) {
                break;
            }

            // retry
            Debug.Log("Retry!");
            isRetry = true;
        }
    }

	/// <summary>
	/// Each frame, every free slot takes the next queued pair and starts a worker coroutine. The
	/// loop ends when all slots are free and the queue is empty. Example with 7 queued and 5 slots:
	/// 5 start in the first frame, and the other 2 start as slots free up.
	/// </summary>
	private IEnumerator StartMultiDownloadAssetBundle(bool onlyCheck = false) {
		isMultiDownloading = true;
		strMultiDownloadInfo = string.Empty;
		bool AllComplete = true;
		// The total is the queue length when draining starts. Pairs queued while draining are
		// still downloaded but not counted in it.
		TotalPreDownloadNum = multiDownloadQueue.Count;
		CurrentPreDownloadNum = 0;
		
		while (true) {
			AllComplete = true;
			for (int i = 0; i < multiDownloadNum; i++) {
				if (multiBusyDownloading [i] == false) {
					if (multiDownloadQueue.Count > 0) {
						// StartCoroutine runs the worker until its first yield. A bundle already
						// in the cache therefore finishes here and leaves the slot free for the
						// next frame, while a real download has marked the slot busy before this
						// call returns.
						CoroutineHub.GetInstance().StartCoroutine(DownloadAssetBundleComplete(i, multiDownloadQueue.Dequeue(), onlyCheck));
						AllComplete = false;
					}
				} else {
					AllComplete = false;
				}
			}
			// Finishing requires that no worker was started in this pass and no slot is busy, so
			// the loop always waits at least one extra frame after the last start.
			if(AllComplete){
				break;
			}
			yield return null;
		}
		
		isMultiDownloading = false;
	}
	
	// 今後ロードをしなければならないデータの情報を蓄積する
	private void MultiDownloadAssetBundle(string bundleName) {
		// Empty names come from the name builders for the main unit or negative ids and are
		// ignored.
		if (string.IsNullOrEmpty (bundleName)) {
			return;
		}
		
		bool findFlag = false;
		// Only names present in the server list are queued. The queued object is the server list's
		// own pair, so later calls with the same name find it with Contains.
		foreach (BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
			if (aBundle.URL.CompareTo (bundleName) == 0) {
				if (!multiDownloadQueue.Contains(aBundle)){
					multiDownloadQueue.Enqueue(aBundle);
				}
				findFlag = true;
				break;
			}
		}
		
		if (findFlag == false) {
			Debug.LogWarning("No asset bundle in the *List* : " + bundleName);
		}
	}

	//
	// MultiDownload用ファイル名生成
	//
	private string GetUnitImageAssetBundleName(int imageID) {
		// A negative id or the main unit gives an empty name, which MultiDownloadUnitImage treats
		// as nothing to queue.
		if (imageID < 0 || UnitDataObject.IsMyMainUnit(imageID)) {
			// if player main unit, do not download now
			return string.Empty;
		}

		int unitImageNumber = imageID;
		if (UnitDataObject.IsGenericUnit (unitImageNumber)) {
			// Generic units share one bundle for each block of ten. For example 12347 / 10 =
			// 1234.7, floored to 1234, times 10 gives 12340, so the name is
			// "Images_12340.sheenaAssetBundle".
			unitImageNumber = Mathf.FloorToInt(unitImageNumber / 10.0f) * 10;
		}

		return "Images_" + unitImageNumber + ".sheenaAssetBundle";
	}
	
	/// <summary>
	/// Queues every server bundle whose name starts with extAnim; LoadAnimClip later reads these by
	/// folder name. The other ext helpers below do the same for their own prefixes.
	/// </summary>
	private void MultiDownloadExtAnims(){
		foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
			if(aBundle.URL.StartsWith("extAnim") == false){
				continue;
			}
			
			if (!multiDownloadQueue.Contains(aBundle)){
				multiDownloadQueue.Enqueue(aBundle);
			}
		}
	}
	
	private void MultiDownloadExtAudios(){
		foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
			if(aBundle.URL.StartsWith("extAudio") == false){
				continue;
			}
			
			if (!multiDownloadQueue.Contains(aBundle)){
				multiDownloadQueue.Enqueue(aBundle);
			}
		}
	}
	
	private void MultiDownloadExtVFXs(){
		foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
			if(aBundle.URL.StartsWith("extFX") == false){
				continue;
			}
			
			if (!multiDownloadQueue.Contains(aBundle)){
				multiDownloadQueue.Enqueue(aBundle);
			}
		}
	}
	
	private void MultiDownloadExtWeapons(){
		foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
			if(aBundle.URL.StartsWith("extWeapon") == false){
				continue;
			}
			
			if (!multiDownloadQueue.Contains(aBundle)){
				multiDownloadQueue.Enqueue(aBundle);
			}
		}
	}
	
	private void MultiDownloadExtAtlas(){
		foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
			if(aBundle.URL.StartsWith("extAtlas") == false){
				continue;
			}
			
			if (!multiDownloadQueue.Contains(aBundle)){
				multiDownloadQueue.Enqueue(aBundle);
			}
		}
	}
	
	/// <summary>
	/// Turns an image id into a bundle name and queues it; an empty name means nothing to queue.
	/// </summary>
	private void MultiDownloadUnitImage(int targetUnitID) {
		string imageAssetBundleName = GetUnitImageAssetBundleName (targetUnitID);
		if (imageAssetBundleName == string.Empty) {
			return;
		}

		MultiDownloadAssetBundle(imageAssetBundleName);
	}

	private string GetUnitModelAssetBundleName(int modelID) {
		// Same exclusion and ten-block rounding as the image name, with the "Unit_" prefix.
		if (modelID < 0 || UnitDataObject.IsMyMainUnit(modelID)) {
			// if player main unit, do not download now
			return string.Empty;
		}

		int unitModelNumber = modelID;
		if (UnitDataObject.IsGenericUnit (unitModelNumber)) {
			unitModelNumber = Mathf.FloorToInt(unitModelNumber / 10.0f) * 10;
		}

		return "Unit_" + unitModelNumber + ".sheenaAssetBundle";
	}

	private void MultiDownloadUnitModel(int targetUnitID) {
		string unitAssetBundleName = GetUnitModelAssetBundleName (targetUnitID);
		if (unitAssetBundleName == string.Empty) {
			return;
		}
		
		MultiDownloadAssetBundle(unitAssetBundleName);
	}

	private string GetUnitCVAssetBundleName(int cvID) {
		// Same rules again with the "Unit_CV_" prefix. That name also starts with "Unit_", which
		// matters for prefix-based release.
		if (cvID < 0 || UnitDataObject.IsMyMainUnit(cvID)) {
			// if player main unit, do not download now
			return string.Empty;
		}

		int unitCVNumber = cvID;
		if (UnitDataObject.IsGenericUnit (unitCVNumber)) {
			unitCVNumber = Mathf.FloorToInt(unitCVNumber / 10.0f) * 10;
		}

		return "Unit_CV_" + unitCVNumber + ".sheenaAssetBundle";
	}
	
	/// <summary>
	/// Queues the voice bundle for a CV id unless the name builder returned empty.
	/// </summary>
	private void MultiDownloadUnitCV(int targetUnitID) {
		string unitAssetBundleName = GetUnitCVAssetBundleName (targetUnitID);
		if (unitAssetBundleName == string.Empty) {
			return;
		}
		
		MultiDownloadAssetBundle(unitAssetBundleName);
	}

    /// <summary>
    /// Only paths under "BGM/" map to a bundle. "BGM/x" becomes "BGM_x.sheenaAssetBundle", and
    /// deeper paths use the set bundle, so "BGM/Foo/bar" becomes "BGMS_Foo.sheenaAssetBundle".
    /// </summary>
    private string GetBGMBundleName(string path = null) {
        // A path that does not start with "BGM/" (including one written with a backslash) gives an
        // empty name, which callers skip.
        if (string.IsNullOrEmpty(path)) { return string.Empty; }
        if (path.StartsWith("BGM/") == false) { return string.Empty; }

        string[] directoryName = path.Split(new char[] { '/', '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
        // Splitting on both slashes means "BGM/Set\\track" also counts as three segments and maps
        // to "BGMS_Set.sheenaAssetBundle".
        if (directoryName.Length > 2) { return "BGMS_" + directoryName[1] + ".sheenaAssetBundle"; }

        path = path.Replace('/', '_');
        path = path + ".sheenaAssetBundle";
        return path;
    }

    /// <summary>
    /// Same naming rules as PreLoadBGM, but the bundle is queued for the parallel downloader
    /// instead of being loaded.
    /// </summary>
    public void MultiDownloadBGM(string bgmFileName) {
        char[] delimiters = { '/', '\\' };
        string[] directoryName = bgmFileName.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
        if (directoryName.Length <= 1) {
            Debug.LogError("PreLoadBGM : " + bgmFileName + " <- What's this?!");
            return;
        }

        // construct assetbundle name
        string unitAssetBundleName = string.Empty;
        // For example "BGM/battle" gives "BGM_battle.sheenaAssetBundle", and "BGM/Event/theme"
        // gives "BGMS_Event.sheenaAssetBundle".
        if (directoryName.Length == 2) {
            unitAssetBundleName = "BGM_" + directoryName[1] + ".sheenaAssetBundle";
        } else {
            unitAssetBundleName = "BGMS_" + directoryName[1] + ".sheenaAssetBundle";
        }

        // find
        bool isFounded = false;
        // The name is checked against the server list here so a missing bundle is logged as an
        // error; MultiDownloadAssetBundle then checks it again before queueing.
        foreach (BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
            if (aBundle.URL.CompareTo(unitAssetBundleName) == 0) {
                MultiDownloadAssetBundle(aBundle.URL);
                isFounded = true;
                break;
            }
        }

        // not found
        if (isFounded == false) {
            Debug.LogError("No unit asset bundle in the *List* : " + unitAssetBundleName);
            return;
        }
    }

    /// <summary>
    /// Worker for one parallel slot. It downloads a single pair, writes it to the cache, records it
    /// as current in the local list and checks it. The slot stays busy until the very end, which is
    /// what keeps StartMultiDownloadAssetBundle waiting.
    /// </summary>
    public IEnumerator DownloadAssetBundleComplete(int downloaderIndex, BundleList.URLVersionPair aBundle, bool onlyCheck = false) {
        // A bundle that already validates ends the worker before the slot is marked busy or the
        // counter is incremented.
        if (CheckAndLoadBundle(aBundle.URL, onlyCheck)) {
            yield break;
        }

        multiBusyDownloading[downloaderIndex] = true;
        DebugUI.SendMsg("download bundle : " + aBundle.URL);

        // A failed request is logged and made again without limit. Only a successful response
        // leaves this loop, either after the check or on an invalid cache path.
        while (true) {
            multiDownloader[downloaderIndex] = new WWW(bundleBaseURL + aBundle.URL);
            yield return multiDownloader[downloaderIndex];
            if (multiDownloader[downloaderIndex].error == null) {
                // Names that would resolve outside the cache folder get no path, and the worker
                // stops without writing.
                string cacheFilePath = GetCacheFilePath(aBundle.URL);
                if (cacheFilePath == null) {
                    Debug.LogError("Invalid asset bundle name : " + aBundle.URL);
                    DebugUI.SendErrorMsg("Invalid asset bundle name : " + aBundle.URL);
                    break;
                }
                File.WriteAllBytes(cacheFilePath, multiDownloader[downloaderIndex].bytes);

                // The local entry is replaced with the server entry before the check below.
                // CheckAndLoadBundle requires the local CRC to equal the server CRC before it even
                // reads the file.
                BundleList.URLVersionPair serverInfo = serverBundleList.SearchURL(aBundle.URL);
                BundleList.URLVersionPair localInfo = localBundleList.SearchURL(aBundle.URL);
                if (serverInfo != null) {
                    if (localInfo != null) {
                        localBundleList.bundles.Remove(localInfo);
                    }
                    localBundleList.bundles.Add(serverInfo);
                }

                SaveLocalBundleList();

                // The WWW's own bundle is unloaded so the same bundle is not open twice; the
                // cached copy is what CheckAndLoadBundle opens.
                if (multiDownloader[downloaderIndex].assetBundle != null) {
                    multiDownloader[downloaderIndex].assetBundle.Unload(true);
                }

                // A file whose CRC32 does not match is logged as corrupted and is not downloaded
                // again by this worker.
                if (CheckAndLoadBundle(aBundle.URL, onlyCheck)) {
                    break;
                }
                Debug.LogError("Corrupted asset bundle : " + aBundle.URL);
                DebugUI.SendErrorMsg("Corrupted asset bundle : " + aBundle.URL);
                break;
            } else {
                Debug.Log("Download Failed : " + multiDownloader[downloaderIndex].error);
                DebugUI.SendWarningMsg("Download Failed : " + multiDownloader[downloaderIndex].error);
                DebugUI.SendWarningMsg("Retry download bundle : " + aBundle.URL);
            }
        }
        
        CurrentPreDownloadNum++;

        strMultiDownloadInfo = "OK!";
        // The slot is freed last, so the scheduler can only give it a new pair after the counter
        // and the local list are up to date.
        multiBusyDownloading[downloaderIndex] = false;
    }

	//
	// 全リソースダウンロード
	//
	public IEnumerator DownloadAssetBundles(bool clearCache = false) {
		// Assetingの値が不正な時(実機デバック時)はバンドルは使わない
		if (isUseAssetBundle == false) {
			// Same early exit as the PreLoads when bundles are disabled.
			busyLoading = false;
			yield break;
		}
		
		busyLoading = true;
		
		// Every server bundle is either counted as already valid or queued. The check passes
		// onlyCheck true, so nothing is opened at this stage.
		foreach(BundleList.URLVersionPair aBundle in serverBundleList.bundles){
			if (CheckAndLoadBundle (aBundle.URL, true)) {
				CurrentPreDownloadNum++;
			} else {
				MultiDownloadAssetBundle(aBundle.URL);
			}
		}
		
		// StartMultiDownloadAssetBundle resets the counters to the queue it drains.
		IEnumerator e = StartMultiDownloadAssetBundle(onlyCheck: true);
		while (e.MoveNext()) {
			yield return null;
		}
		
		busyLoading = false;
	}

	//
	// テキストデータのロード
	//
	public string LoadTXT(string assetID) {
		// Splits assetID into folder and file name without extension; for example
		// "Table/unit.json" gives "Table" and "unit".
		string assetPath = string.Empty;
		string assetName = string.Empty;
		string finalAssetPath = string.Empty;
		
		ParseAssetID (ref assetID, ref assetPath, ref assetName);

		// With local static data, a LocalDatabase table stored under the full assetID comes first.
		// Otherwise Resources is used, for example Resources.Load("Table/unit"), and a missing
		// asset gives an empty string.
		if (isLocalStaticData) {
			finalAssetPath = assetPath + "/" + assetName;

			if (LocalDatabase.ServerTableExist(assetID)) {
				// LocalDatabaseから読み込む
				return LocalDatabase.GetTable(assetID);
			}
			
			TextAsset _tmp_asset = Resources.Load(finalAssetPath) as TextAsset;
			if (_tmp_asset == null) {
				return string.Empty;
			}
			return _tmp_asset.text;
		} else {
			// LocalDatabaseから読み込む
			return LocalDatabase.GetTable(assetID);
		}
	}

	//return: Asset
	//para1:filepath
	//para2:type
    public Object LoadAsset(string assetID, System.Type type = null) {
        // Resolves an asset in this order: an open bundle, a built-in bundle from streaming
        // assets, a cached bundle file, and Resources when no bundle rule applies.
        string assetPath = string.Empty;
        string assetName = string.Empty;
        string finalAssetPath = string.Empty;

        // For example "Unit/Image/s12345.png" splits into "Unit/Image" and "s12345", which
        // CheckLoadFromAssetBuindle maps to "Images_12345.sheenaAssetBundle".
        ParseAssetID(ref assetID, ref assetPath, ref assetName);

        string assetBundleName = string.Empty;

        //檢查讀取來源
        if (CheckLoadFromAssetBuindle(assetName, assetPath, ref assetBundleName)) {
            // A bundle already open answers directly; a null type loads by name alone.
            if (loadedBundles.ContainsKey(assetBundleName) == true) {
                if (type == null) {
                    return loadedBundles[assetBundleName].Load(assetName);
                } else {
                    return loadedBundles[assetBundleName].Load(assetName, type);
                }
            } else {
                // Names containing _Builtin are packaged with the build, so they are read from
                // streaming assets rather than the download cache.
                if (assetBundleName.Contains("_Builtin")) {
                    // This drives the WWW coroutine synchronously, waiting for each request it
                    // yields; a bundle that loads is kept in loadedBundles, one that fails falls
                    // through to the return-to-Title path below.
                    IEnumerator e = LoadAssetBundleInStreamingAsset(assetBundleName);
                    while (e.MoveNext()) {
                        while (!downloader.isDone) {
                            ;
                        }
                    }

                    if (loadedBundles.ContainsKey(assetBundleName) == true) {
                        if (type == null) {
                            return loadedBundles[assetBundleName].Load(assetName);
                        } else {
                            return loadedBundles[assetBundleName].Load(assetName, type);
                        }
                    }
                } else {
                    // A cached file is opened synchronously on first use. Images_ bundles are not
                    // searched for materials; other bundles get their shaders rebound by name
                    // before being kept.
                    if (File.Exists(cacheAssetPath + assetBundleName)) {
                        Debug.Log("Load Asset Bundle: " + assetBundleName);

                        byte[] bundleBytes = File.ReadAllBytes(cacheAssetPath + assetBundleName);
                        AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate(bundleBytes);
                        if (assetBundleName.StartsWith("Images_") == false) {
                            System.Object[] materials = bundle.LoadAll(typeof(Material));
                            foreach (Material m in materials) {
                                string shaderName = m.shader.name;
                                Shader newShader = Shader.Find(shaderName);
                                if (newShader != null) {
                                    m.shader = newShader;
                                } else {
                                    Debug.LogWarning("unable to refresh shader: " + shaderName + " in material " + m.name);
                                }
                            }
                        }
                        loadedBundles.Add(assetBundleName, bundle);

                        DebugUI.SendMsg("Load Asset Bundle Finish: " + assetBundleName);
                        if (type == null) {
                            return loadedBundles[assetBundleName].Load(assetName);
                        } else {
                            return loadedBundles[assetBundleName].Load(assetName, type);
                        }
                    } else {
                        // A bundle that is neither open nor cached but is on the server list falls
                        // through to the return to Title. A name not on the list only returns null
                        // with a warning.
                        bool findFlag = false;
                        foreach (BundleList.URLVersionPair aBundle in serverBundleList.bundles) {
                            if (aBundle.URL.CompareTo(assetBundleName) == 0) {
                                findFlag = true;
                                break;
                            }
                        }
                        if (findFlag == false) {
                            Debug.LogWarning("No asset bundle in the *List* : " + assetBundleName);
                            return null;
                        }
                    }
                }
                // Reached when a built-in bundle could not be opened or a listed bundle was never
                // downloaded; the init prefab is closed and the Title scene is loaded.
                Debug.LogError("Preload " + assetBundleName+" is not found, return to Title !");
                InitPrefab.Close();
                Application.LoadLevel("Title"); // 置かれなかった場合においてタイトルに戻す
                return null;
            }
        } else {
            // No bundle rule applied, so the path without extension is loaded from Resources.
            finalAssetPath = assetPath + "/" + assetName;
            if (null == type) {
                return Resources.Load(finalAssetPath);
            }
            return Resources.Load(finalAssetPath, type);
        }
    }

	//
	// Opens a built-in bundle from streaming assets and keeps it in loadedBundles.
	//
	public IEnumerator LoadAssetBundleInStreamingAsset(string bundleName) {
		// ロード
		downloader = new WWW( streamingAssetPath + bundleName );
		// Uses the shared downloader, which LoadAsset also reads to wait for completion.
		yield return downloader;
		if(downloader.error != null){
			Debug.LogWarning (bundleName + " load failed! ok?");
		} else {
			// Dictionary.Add would throw for a name already open; LoadAsset only calls this after
			// ContainsKey is false.
			loadedBundles.Add (bundleName, downloader.assetBundle);
		}
	}

	//
	// アニメデータ名からアニメファイルをロードする
	//
	public UnityEngine.AnimationClip LoadAnimClip(string path) {
        // Null or empty paths return null before any lookup.
        if (string.IsNullOrEmpty(path)) { return null; }

        AnimationClip clip = null;
		// An extAnim path such as "extAnimBattle/attack" has one folder, so LoadAsset maps it to
		// "extAnimBattle.sheenaAssetBundle", one of the bundles the ext helpers queue. Other paths
		// load from Resources.
		if (path.StartsWith ("extAnim")) {
			clip = LoadAsset (path) as AnimationClip;
		} else {
			clip = Resources.Load (path) as AnimationClip;
		}

		return clip;
	}
	
	//
	// 音声データ名から音声ファイルをロードする
	//
	public UnityEngine.AudioClip LoadAudioClip(string path) {
        if (string.IsNullOrEmpty(path)) { return null; }

        AudioClip clip = null;
		// Same split for audio: extAudio paths are read from their bundle and all other paths from
		// Resources.
		if (path.StartsWith ("extAudio")) {
			clip = LoadAsset (path) as AudioClip;
		} else {
			clip = Resources.Load (path) as AudioClip;
		}
		
		return clip;
	}

	//
	// テクスチャのロード
	//
	public UIAtlas LoadTextureAtlas(string path) {
        if (string.IsNullOrEmpty(path)) { return null; }
        
		UIAtlas atlas = null;
		// The atlas is a GameObject carrying a UIAtlas component; a missing object gives null
		// instead of an exception.
		if (path.StartsWith ("extAtlas")) {
			GameObject atlasGO = LoadAsset (path, typeof(GameObject)) as GameObject;
			if (atlasGO != null) {
				atlas = atlasGO.GetComponent<UIAtlas>();
			}
		} else {
			GameObject atlasGO = Resources.Load (path, typeof(GameObject)) as GameObject;
			if (atlasGO != null) {
				atlas = atlasGO.GetComponent<UIAtlas>();
			}
		}
		
		return atlas;
	}
	
	//
	// VFXのロード
	//
	public UnityEngine.GameObject LoadVFX(string path) {
        if (string.IsNullOrEmpty(path)) { return null; }
        
		GameObject go = null;
		// extFX paths come from bundles and all others from Resources, both loaded as GameObject.
		if (path.StartsWith ("extFX")) {
			go = LoadAsset (path, typeof(GameObject)) as GameObject;
		} else {
			go = Resources.Load (path, typeof(GameObject)) as GameObject;
		}
		
		return go;
	}

	//
	// バンドルダウンロード
	//
	public IEnumerator DownloadAssetBundle (string URL, System.Action<AssetBundle> endingCallback) {
		// Used by the single-bundle loops. The callback is called on every path, including
		// failures, because AfterDownload is what clears busyDownloading for the waiting loop.
		downloader = new WWW (bundleBaseURL + URL);
		yield return downloader;
		if(downloader.error == null){
            string cacheFilePath = GetCacheFilePath(URL);
            // A name that resolves outside the cache gets a null bundle passed to the callback, so
            // the waiting loop checks again and retries.
            if (cacheFilePath == null) {
                Debug.LogError("Invalid asset bundle name : " + URL);
                endingCallback(null);
                yield break;
            }
            File.WriteAllBytes(cacheFilePath, downloader.bytes);

            // As in the parallel worker, the local entry must match the server entry before
            // CheckAndLoadBundle will accept the file.
            BundleList.URLVersionPair serverInfo = serverBundleList.SearchURL(URL);
            BundleList.URLVersionPair localInfo = localBundleList.SearchURL(URL);
            if (serverInfo != null) {
                if (localInfo != null) {
                    localBundleList.bundles.Remove(localInfo);
                }
                localBundleList.bundles.Add(serverInfo);
            }

            SaveLocalBundleList();

			endingCallback(downloader.assetBundle);
		}else{
			Debug.Log("Download Failed! " + URL);
			endingCallback(null);
		}
	}
	
	//
	// キャッシュフォルダ内のファイルパス (フォルダ外なら null)
	//
	private string GetCacheFilePath(string bundleName) {
		// Returns null for empty names and for any name that resolves outside the cache folder.
		if (string.IsNullOrEmpty(bundleName)) {
			return null;
		}
		string baseFullPath = Path.GetFullPath(cacheAssetPath);
		// A trailing separator is added so a sibling folder whose name only starts with the cache
		// folder's name does not pass the prefix test. For example ".../Bundle2/x" does not start
		// with ".../Bundle/".
		if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFullPath.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
			baseFullPath += Path.DirectorySeparatorChar;
		}
		// GetFullPath resolves ".." segments, so "../x" ends up outside the cache folder and is
		// refused below.
		string fullPath = Path.GetFullPath(Path.Combine(cacheAssetPath, bundleName));
		if (!fullPath.StartsWith(baseFullPath, System.StringComparison.Ordinal)) {
			return null;
		}
		return fullPath;
	}

	//
	// パスファイル名拡張子の分解
	//
	public void ParseAssetID(ref string assetID, ref string path, ref string assetName) {
		// assets/DocLib/DocLoader.cs -> "separate" <- as 3 piece
		char[] delimiters = { '/', '\\' };
		// An ID without any slash is logged and leaves path and assetName as the caller passed
		// them, usually empty.
		int lastIndex = assetID.LastIndexOfAny(delimiters);
		if ( lastIndex < 0 ) {
			Debug.LogError("Invalid asset path: "+assetID);
			return;
		}
		
		// Only the last dot is removed, so "Event/a.b.txt" gives the name "a.b".
		path = assetID.Remove(lastIndex);	// trim file name
		assetName = assetID.Substring(lastIndex + 1);	// file name
		lastIndex = assetName.LastIndexOf('.');	// ex '.', remove it
		if ( lastIndex != -1 ) {
			assetName = assetName.Remove(lastIndex);
		}
	}

	//
	// 非同期ロードしたバンドルから読み込む
	//
	public bool CheckLoadFromAssetBuindle(string name, string path, ref string assetBundleName) {
		// Returns true and sets assetBundleName when a rule matches; the first matching rule wins.
		// False sends LoadAsset to Resources, as does an empty path.
		if (isUseAssetBundle == false) { return false; }

		char[] delimiters = { '/', '\\' };
		string[] directoryName = path.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
		if (directoryName.Length <= 0) {
			return false;
		}
		
		// built-in asset filters
		if (path.IndexOf (BuiltInName, System.StringComparison.OrdinalIgnoreCase) >= 0) {
			// For example "Tiles/_builtin/grass" gives "Tiles_Builtin.sheenaAssetBundle".
			assetBundleName = directoryName[0] + "_Builtin.sheenaAssetBundle";
		   	return true;
		}
		
		// music filters
		if (directoryName.Length == 1 && directoryName[0].CompareTo ("BGM") == 0) {
			// "BGM/op" is excluded and loads from Resources; any other "BGM/name" maps to
			// "BGM_name.sheenaAssetBundle".
			if (name.CompareTo ("op") == 0) {
				// 初回起動ムービーは別処理
				return false;
			}
			
			assetBundleName = "BGM_"+name+".sheenaAssetBundle";
			return true;
		}

		// Deeper music paths share a set bundle, for example "BGM/Event/x" gives
		// "BGMS_Event.sheenaAssetBundle".
		if (directoryName.Length > 1 && directoryName [0].CompareTo ("BGM") == 0) {
			assetBundleName = "BGMS_" + directoryName [1] + ".sheenaAssetBundle";
			return true;
		}
		
		// FolderAnem/FileName 形式で書いてること前提で処理
		if(isUseAssetBundle == false){
			return false;
		}

		// Tiles form
		if (directoryName.Length > 1 && directoryName[0].CompareTo ("Tiles") == 0) {
			// For example "Tiles/Forest/ground" gives "Tiles_Forest.sheenaAssetBundle", matching
			// the theme name queued in PreLoadStageMode.
			assetBundleName = "Tiles_" + directoryName[1] + ".sheenaAssetBundle";
			return true;
		}
		
		// Event form
		if(directoryName.Length >= 1 && directoryName[0].CompareTo ("Event") == 0) {
			// Every path under "Event", at any depth, lives in the one Event bundle.
			assetBundleName = "Event.sheenaAssetBundle";
			
			return true;
		}
		
		// Every path under "Language" lives in the one Language bundle.
		if(directoryName.Length >= 1 && directoryName[0].CompareTo ("Language") == 0) {
			assetBundleName = "Language.sheenaAssetBundle";
			
			return true;
		}
		
		// Chara form
		if(directoryName[0].CompareTo("Unit")==0){
			
			// Image names may carry a leading 's', which is dropped. int.Parse then requires the
			// rest to be numeric and throws otherwise. Generic ids use the same ten-block rounding
			// as GetUnitImageAssetBundleName.
			if(directoryName.Length > 1 && directoryName[1].CompareTo("Image")==0){
				if (name[0] == 's') {
					name = name.Substring(1);
				}
				
				int unitImageNumber = int.Parse (name);
				if (UnitDataObject.IsGenericUnit (unitImageNumber)) {
					unitImageNumber = Mathf.FloorToInt (unitImageNumber / 10.0f) * 10;
				}
				
				assetBundleName = "Images_" + unitImageNumber + ".sheenaAssetBundle";
				return true;
			} else if (directoryName.Length > 2 && directoryName[1].CompareTo("CV")==0){
				int unitCVNumber = 0;
				if(int.TryParse(directoryName[2],out unitCVNumber)){
					if (UnitDataObject.IsGenericUnit (unitCVNumber)) {
						unitCVNumber = Mathf.FloorToInt (unitCVNumber / 10.0f) * 10;
					}
					
					assetBundleName = "Unit_CV_" + unitCVNumber + ".sheenaAssetBundle";
					return true;
				}
			}
			
			// Any other Unit path with a numeric file name is a model, for example "Unit/12345"
			// gives "Unit_12345.sheenaAssetBundle". Non-numeric names continue to the rules below.
			int unitModelNumber = 0;
			if(int.TryParse(name, out unitModelNumber)){
				if (UnitDataObject.IsGenericUnit (unitModelNumber)) {
					unitModelNumber = Mathf.FloorToInt (unitModelNumber / 10.0f) * 10;
				}
				
				assetBundleName = "Unit_" + unitModelNumber + ".sheenaAssetBundle";
				return true;
			}
		}

        // Backgrounds under "UI/BG" and "UI/BAT_BG" come from the event and battle background
        // bundles.
        if (directoryName.Length > 1 && directoryName[0].CompareTo("UI") == 0 && directoryName[1].CompareTo("BG") == 0) {
            assetBundleName = "Event_BG.sheenaAssetBundle";
            return true;
        }
        if (directoryName.Length > 1 && directoryName[0].CompareTo("UI") == 0 && directoryName[1].CompareTo("BAT_BG") == 0) {
            assetBundleName = "Quest_BG.sheenaAssetBundle";
            return true;
        }

        // 単体do ロード ex //Assets/Quest_BG.sheenaAssetBundle
        if (directoryName.Length == 1) {
            // Any remaining one-folder path uses that folder as the bundle name, which is how the
            // ext* folders and "Unit/foo" (giving Unit.sheenaAssetBundle) resolve.
            assetBundleName = directoryName[0] + ".sheenaAssetBundle";
            return true;
        }
		
		// Deeper paths that match no rule stay in Resources.
		return false;
	}

	//
	// リソース変数ロードからバンドル内データをRelease
	//
	public void ReleaseLoadedLotteryAssetBundle(int targetUnitID) {
		// The id is used directly as the image and CV number, without looking up unit data.
		// Unload(true) destroys objects already taken from those bundles.
		string imageAssetBundleName = GetUnitImageAssetBundleName (targetUnitID);
		if (loadedBundles.ContainsKey(imageAssetBundleName)) {
            loadedBundles[imageAssetBundleName].Unload(true);
            loadedBundles.Remove(imageAssetBundleName);
        }
		
		string unitCVAssetBundleName = GetUnitCVAssetBundleName (targetUnitID);
		if (loadedBundles.ContainsKey(unitCVAssetBundleName)) {
            loadedBundles[unitCVAssetBundleName].Unload(true);
            loadedBundles.Remove(unitCVAssetBundleName);
        }
	}
	
	/// <summary>
	/// Releases image, model and CV bundles for an id, each only when it is currently open.
	/// </summary>
	public void ReleaseLoadedUnitAssetBundle(int targetUnitID) {
		string imageAssetBundleName = GetUnitImageAssetBundleName (targetUnitID);
        if (loadedBundles.ContainsKey(imageAssetBundleName)) {
            loadedBundles[imageAssetBundleName].Unload(true);
            loadedBundles.Remove(imageAssetBundleName);
        }
		
		string unitModelAssetBundleName = GetUnitModelAssetBundleName (targetUnitID);
        if (loadedBundles.ContainsKey(unitModelAssetBundleName)) {
            loadedBundles[unitModelAssetBundleName].Unload(true);
            loadedBundles.Remove(unitModelAssetBundleName);
        }
		
		string unitCVAssetBundleName = GetUnitCVAssetBundleName (targetUnitID);
		if (loadedBundles.ContainsKey(unitCVAssetBundleName)) {
            loadedBundles[unitCVAssetBundleName].Unload(true);
            loadedBundles.Remove(unitCVAssetBundleName);
        }
	}
	
	/// <summary>
	/// Waits the given seconds before releasing, for example so a scene can finish using the images
	/// first.
	/// </summary>
	public IEnumerator DelayAndReleaseLoadedAssetBundleInEvent(float sec, string eventFileName) {
		yield return new WaitForSeconds(sec);
		ReleaseLoadedAssetBundleInEvent(eventFileName);
	}
	
	public void ReleaseLoadedAssetBundleInEvent(string eventFileName) {
		// Reads the same script as the preload helpers, so it visits the same faces they loaded.
		TextAsset temp = GetInstance().LoadAsset (eventFileName) as TextAsset;
		EventNode[] EventQueue = null;
		if (temp != null) {
			EventQueue = JsonMapper.ToObject<EventNode[]>(temp.text);
		}
		if (EventQueue != null) {
			List<int> alreadyScanAssetBundleNumber = new List<int> ();
			for (int i = 0; i < EventQueue.Length; i++) {
				if (string.IsNullOrEmpty(EventQueue[i].music) == false) {
					string bgmAssetBundleName = "BGM/" + EventQueue[i].music;
					if (loadedBundles.ContainsKey(bgmAssetBundleName)) {
						loadedBundles[bgmAssetBundleName].Unload(true);
						loadedBundles.Remove(bgmAssetBundleName);
					}
				}

				// Each face number is visited once; only numbers from 2000 up were loaded as
				// images.
				if (alreadyScanAssetBundleNumber.Contains (EventQueue [i].faceID)) { continue; }
				if (EventQueue [i].faceID >= 2000) { // ego male player
					string imageAssetBundleName = GetUnitImageAssetBundleName (EventQueue[i].faceID);
		            if (loadedBundles.ContainsKey(imageAssetBundleName)) {
		                // Unload(false) closes the bundle but keeps objects already loaded from
		                // it, so faces still on screen stay valid.
		                loadedBundles[imageAssetBundleName].Unload(false); // ここはあえてfalse
		                loadedBundles.Remove(imageAssetBundleName);
		            }
		        }
		        alreadyScanAssetBundleNumber.Add (EventQueue [i].faceID);
		    }
		}
	}

    /// <summary>
    /// Releases every open bundle whose name starts with prefixName. "Unit_" therefore also matches
    /// "Unit_CV_" bundles, and "Unit_Builtin" when includeBuiltin is true.
    /// </summary>
    public void ReleaseLoadedAssetBundle(string prefixName, bool includeBuiltin) {
		// Matching names are collected first because removing from a Dictionary while enumerating
		// it throws.
		List<string> removeList = new List<string> ();
		removeList.Clear ();
        foreach (KeyValuePair<string, AssetBundle> kvp in loadedBundles) {
            if (!includeBuiltin) {
                if (kvp.Key.Contains("_Builtin")) {
                    continue;
                }
            }

			if (kvp.Key.Contains(prefixName) && kvp.Key.IndexOf(prefixName) == 0) {
				removeList.Add(kvp.Key);
			}
        }
		for (int i = 0; i < removeList.Count; i++) {
			AssetBundle ab = null;
			if (loadedBundles.TryGetValue (removeList[i], out ab)) {
				// Entries whose bundle is null are left in the dictionary.
				if (ab != null) {
					ab.Unload (true);
					loadedBundles.Remove (removeList[i]);
					Debug.LogWarning("Remove AssetBundle : " + removeList[i]);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns null for a missing file; otherwise reads the whole file with StreamReader's default
	/// encoding detection.
	/// </summary>
	public string ReadTextFile(string path) {
        if (!File.Exists(path)) {
            Debug.LogWarning("Missing file \"" + path + "\"");
            return null;
        }
        
        string textStream;
        using (FileStream openStream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
            using (StreamReader readStream = new StreamReader(openStream)) {
                textStream = readStream.ReadToEnd();
            }
        }

        return textStream;
    }

	public void SaveLocalBundleList() {
		// Serializes, encrypts and overwrites the cached list in full each time; PreLoadInitMode
		// decrypts it with the same key pair.
		string bundleListJson = LitJson.JsonMapper.ToJson(localBundleList);
		string encodedString = DeEncode.EncryptString(bundleListJson, BundleListKey, BundleListIv);
		StreamWriter somestream = new StreamWriter(cacheAssetPath + "BundleList.json", false);
		somestream.WriteLine (encodedString);
		somestream.Close ();
		somestream.Dispose();
	}

	//
	// CRC判定
	//
	public bool CheckAndLoadBundle(string bundleName, bool onlyCheck = false) {
		// criteria
		var s = serverBundleList.SearchURL (bundleName);
		//localBundleList == null事前に作ってるから未チェックでOK
		var l = localBundleList.SearchURL (bundleName);
		// A bundle is valid only when both lists have an entry, their CRCs are equal, the cached
		// file exists and its CRC32 equals that CRC. Any failed step returns false, which makes
		// callers download it.
		if (s != null) {
			if (l != null) {
				
				// Unequal CRCs mean the server has a newer version than the one recorded locally.
				if (s.newCRC == l.newCRC) {
					//判断是否存在
					if(File.Exists(cacheAssetPath + bundleName)){
						
						// The whole file is read once, both for the CRC and, when needed, for
						// opening the bundle.
						byte[] bundleBytes = File.ReadAllBytes(cacheAssetPath + bundleName);//CRCチェック用data
						// 実在してるファイルに対してはこっちでチェック
						if (l.newCRC == DeEncode.GetCRC32Hash (bundleBytes)) {

							// With onlyCheck, or when the bundle is already open, only validity is
							// reported and nothing new is opened.
							if (onlyCheck == false && loadedBundles.ContainsKey(bundleName) == false) {
								
								AssetBundle bundle = AssetBundle.CreateFromMemoryImmediate (bundleBytes);
								// Image bundles skip the material scan; other bundles have their
								// shaders rebound by name as in the built-in loads.
								if (bundleName.StartsWith ("Images_") == false) {
									System.Object[] materials = bundle.LoadAll (typeof(Material));
									foreach (Material m in materials) {
										string shaderName = m.shader.name;
										Shader newShader = Shader.Find (shaderName);
										if (newShader != null) {
											m.shader = newShader;
										} else {
											Debug.LogWarning ("unable to refresh shader: " + shaderName + " in material " + m.name);
										}
									}
								}
								loadedBundles.Add (bundleName, bundle); // 待在記憶體節省 I/O
							}
						
							return true;
						} else {
							// File CRC differs from the recorded one, so the file is treated as
							// damaged and false is returned.
							DebugUI.SendErrorMsg ("bundle : "+bundleName+", CRC Error [local] " + l.newCRC + " [file] " + DeEncode.GetCRC32Hash (bundleBytes));
						}
					}
				} else {
					// Server CRC differs from the local record, so the bundle is treated as out of
					// date.
					DebugUI.SendWarningMsg ("bundle : "+bundleName+", CRC Error [server] " + s.newCRC + " [local] " + l.newCRC);
				}
			}
		}
		return false;
	}
}
