using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;


#if UNITY_EDITOR
using UnityEditor;
#endif


public class InitPrefab : MonoBehaviour
{
    public GameObject GO;
    public GameObject PRImage;
    public GameObject MsgBox;
    public UISlider ProgBar;
	public UILabel debugLabel;

    private bool canClick;
    private bool clicked;
    public UILabel comicClickMsg;

    private static InitPrefab ins;

    public static bool WaitResUnload = false;
    public void ComicClicked()
    {
        if (!canClick)
        {
            return;
        }
        clicked = true;
    }

    public static GameObject memoryObject;
    public static void GoStageScene()
    {
        Close();
        Application.LoadLevel("Stage");
    }


    public static void GoGVGScene()
    {
        Close();
        Application.LoadLevel("GuildArena");
    }

    public static void RenewBaseLobby()
    {
        if (memoryObject)
        {
            memoryObject.SetActive(true);
            BaseLobbyMode.Renew();
        }
    }

    public static void Close()
    {
        if (memoryObject)
        {
            memoryObject.SetActive(false);
        }
    }

    void Awake()
    {
        ins = this;
        comicClickMsg.gameObject.SetActive(false);
        StartCoroutine(Enter());
    }

    void SetLoadingPercentage(int i)
    {
        Debug.Log("SetLoadingPercentage:" + i);
    }
    
    IEnumerator Enter()
    {
        Application.backgroundLoadingPriority = ThreadPriority.High;

		GO.SetActive(true);

        if (memoryObject != null)
        {
            PRImage.SetActive(false);
            if (PRImage != null)
            {
                Destroy(PRImage);
            }
            if (MsgBox != null)
            {
                MsgBox.SetActive(false);
            }
        }

        yield return null;

		Debug.Log("Count Down Start");
		Debug.Log("Count Down Over");

        WaitResUnload = true;

        if (comicClickMsg != null)
            comicClickMsg.gameObject.SetActive(false);
		if (memoryObject != null)
        {
            RenewBaseLobby();
        }
        else
        {
			debugLabel.text = "0%";
			yield return new WaitForSeconds(0.1f);
			int fakeP = 0;
			while (fakeP<15){
				fakeP ++;
				debugLabel.text = fakeP+"%";
				yield return new WaitForSeconds(0.05f);
			}
			AsyncOperation op = Application.LoadLevelAdditiveAsync("UISystemGen");

			op.priority = 0;
			while(!op.isDone) {

				fakeP = 15+ (int)(op.progress*100f);
				if (fakeP > 99) fakeP = 99;
				debugLabel.text = fakeP+"%";
				Debug.LogWarning(":90 + " + op.progress.ToString());
				yield return null;// 等待读取关卡数据
			}
			debugLabel.text = 100+"%";
			yield return new WaitForSeconds(0.25f);
           
         
        }
        if (ClientFlag.Get("ComicNoClick") <= 0)
        {
            while (WaitResUnload)
            {
                yield return null;
            }

            if (comicClickMsg != null)
            {
                comicClickMsg.gameObject.SetActive(true);
                MsgBox.SetActive(false);
            }

            canClick = true;
            while (!clicked)
            {
                yield return null;
            }

            canClick = false;
            clicked = false;
        }

        if (PRImage != null)
        {
            Destroy(PRImage);
        }

        if (GO != null)
        {
            Destroy(GO);
        }

        if (memoryObject == null)
        {
			memoryObject = GameObject.Find("____GameObject");
            DontDestroyOnLoad(memoryObject);
        }

        yield return null;
    }


    public static void CloseLoadingWindow()
    {
        if (ins == null)
        {
            return;
        }

        if (ins.GO != null)
        {
            ins.GO.SetActive(false);
        }
    }

}
