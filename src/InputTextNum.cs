/*
 * Shows a count/limit character counter for an input field, reading both numbers fresh from the
 * input each time UpdateDisplay runs.
 */
using UnityEngine;

public class InputTextNum : MonoBehaviour {

    public UIInput container;
    public UILabel displayer;

    int maxText;
    int nowText;

    void OnEnable() {
        if (container == null) {
            container = GetComponent<UIInput>();
        }
        maxText = container.characterLimit;
        UpdateDisplay();
    }

    void Update() {
    }

    /// <summary>
    /// Rereads the limit on every call, so a changed limit shows. With no label, only the fields
    /// update.
    /// </summary>
    public void UpdateDisplay() {
        nowText = container.value.Length;
        maxText = container.characterLimit;

        if (displayer != null) {
            displayer.text = nowText.ToString() + "/" + maxText.ToString();
        }
    }

    public void SetVisiable(bool visiable) {
        // Needs displayer to be assigned.
        displayer.gameObject.SetActive(visiable);
        if (visiable) { 
            UpdateDisplay(); 
        }
    }
}
