/*
 * Sets up a model preview scene. Awake parses the weapon design table into ClientData, prepares
 * master data, builds unitList from the unit prefab folder and shows model 2000 in SceneRoot.
 * showWeapon toggles the weapon panel, closes an open skill list, and rebuilds the weapon rows
 * through updateWeapon only when SceneRoot's unit differs from the one last listed. changeWeapon
 * equips a given weapon on the model. The skill and class tables are static lists that are read
 * from JSON text on first lookup and indexed by position.
 */
using UnityEngine;
using System;
using System.IO;
using AssetBundles;
using System.Collections.Generic;
using LitJson;

public class PreviewMode : MonoBehaviour {
    private static PreviewMode _instance;
    public CameraMovement MainCamera;
    public GameObject WeaponPanel;
    public GameObject SkillPanel;
    public UISprite WeaponChecked;

    public GameObject SkillPositon;
    public ModelRoot SceneRoot;

    public UICamera UICamera;
    public ChangeUnitPanel UnitPanel;
    /// <summary>
    /// Filled by LoadModelList with 0 and 1 first, then one id per unit prefab file name in sorted
    /// file order.
    /// </summary>
    public List<int> unitList;
    

    /// <summary>
    /// Unit whose weapons the panel last listed; showWeapon compares it with SceneRoot.UnitID so
    /// the same unit's list is not rebuilt.
    /// </summary>
    private int lastUnitId;
    
    /// <summary>
    /// Shared by every instance and empty until first use; GetSkillObj and GetClassObj load them on
    /// demand.
    /// </summary>
    public static List<SkillDataObject> StaticSkillDataObj;
    public static List<ClassObject> StaticClassData;

    public static PreviewMode instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<PreviewMode>();
            }
            return _instance;
        }
    }

    private void Awake() {
        string weaponDesignData = AssetManager.GetInstance().LoadTXT("StaticData/Weapon_C.json");
        // The weapon table must be in ClientData before updateWeapon looks up weapons by type.
        ClientData.instance.weaponDesignTable = WeaponDesignTable.ParseDesignData(weaponDesignData);

        ClientData.instance.SetupMasterData();

        LoadModelList();
        SceneRoot.ChangeModel(2000);
    }

    public void showWeapon() {
        // The checkmark's active state is the toggle. When it is hidden, the panel and check are
        // shown and the skill list is toggled through OpenSkillList if it is open. Otherwise both
        // are hidden.
        if (!WeaponChecked.gameObject.active) {
            WeaponPanel.gameObject.SetActive(true);
            WeaponChecked.gameObject.SetActive(true);

            SkillPreviewPanel skillList = SkillPanel.GetComponent<SkillPreviewPanel>();
            if (skillList.isSkillOpen) {
                skillList.OpenSkillList();
            }

            // Rows are rebuilt only when the scene's unit changed since the last build, and
            // lastUnitId is updated after the rebuild.
            if (lastUnitId != SceneRoot.UnitID) {
                updateWeapon();
                lastUnitId = SceneRoot.UnitID;
            }
        } else {
            WeaponPanel.gameObject.SetActive(false);
            WeaponChecked.gameObject.SetActive(false);
        }
    }

    public void enableWeaponList(bool eanble) {
        WeaponPanel.gameObject.SetActive(eanble);
        WeaponChecked.gameObject.SetActive(eanble);
    }

    public void updateWeapon() {
        // Nothing is built while the panel is hidden, so callers must show it first, as showWeapon
        // does.
        if (!WeaponPanel.gameObject.active) {
            return;
        }
        UnitDataObject u = ClientData.GetUnitData(SceneRoot.UnitID);
        List<WeaponDesignData> weapons = new List<WeaponDesignData>();

        if (u == null || u.weapon_type == null) {
            return;
        }

        // Weapons of every type the unit can use are appended in weapon_type order. For example,
        // types [1, 3] list all type-1 weapons, then all type-3 weapons.
        u.weapon_type.ForEach((type) => {
            List<WeaponDesignData> weadata = ClientData.instance.weaponDesignTable.getWenponsByType(type);
            weapons.AddRange(weadata);
        });

        WeaponList wList = WeaponPanel.GetComponent<WeaponList>();
        // Old rows are cleared before new ones are added, and the scroll view is reset to its
        // start afterwards.
        wList.clearList();

        foreach (WeaponDesignData w in weapons) {
            wList.createSkillChild(w);
        }
        wList.scrollView.ResetPosition();
        wList.updateList();


    }

    public void changeWeapon(WeaponDesignData weapon) {
        SceneRoot.ChangeModelEquip(weapon);
    }

    private void LoadModelList() {
        LanguageLoader.GetInstance().InitLanguageFile();
        this.unitList = new List<int>();
        string realPath = Application.dataPath + "/Bundles/Resources/Unit/";
        // A missing folder only logs a warning and leaves unitList empty.
        if (string.IsNullOrEmpty(realPath) || !Directory.Exists(realPath)) {
            Debug.LogWarning(" path [ " + realPath + " ] exists : " + Directory.Exists(realPath));
            return;
        }
        string[] files = Directory.GetFiles(realPath, "*.prefab");
        // By name, as the editor's file system lists them, so the start model 2000 is followed by 2001.
        Array.Sort(files);
        // With no prefabs the list stays empty and 0 and 1 are not added.
        if (files.Length < 1) {
            return;
        }
        unitList.Add(0);
        unitList.Add(1);
        foreach (var str in files) {
            // The folder prefix and extension are stripped and the rest is parsed as an int, so
            // .../Unit/2001.prefab gives 2001. A non-numeric name makes Convert.ToInt32 throw.
            string file_tmp = str.Replace(realPath, string.Empty);
            file_tmp = file_tmp.Replace(".prefab", string.Empty);
            this.unitList.Add(Convert.ToInt32(file_tmp));
        }
    }
    
    public static void InitialStaticSkillDataObj() {
        String text = AssetManager.GetInstance().LoadTXT("StaticData/Skill.txt");
        StaticSkillDataObj = JsonMapper.ToObject<List<SkillDataObject>>(text);
    }

    public static SkillDataObject GetSkillObj(int id) {
        if(StaticSkillDataObj == null) {
            InitialStaticSkillDataObj();
        }
        // id is a list position, not a looked-up key, so it must lie in 0..Count-1.
        return StaticSkillDataObj[id];
    }

    public static void InitialClassData() {
        String class_text = AssetManager.GetInstance().LoadTXT("StaticData/Class.txt");
        StaticClassData = JsonMapper.ToObject<List<ClassObject>>(class_text);
    }

    public static ClassObject GetClassObj( int _class) {
        if(StaticClassData == null) {
            InitialClassData();
        }
        // _class is a position in the class list, so it must lie in 0..Count-1.
        return StaticClassData[_class];
    }
}
