using UnityEngine;
using UnityEngine.UI;

public class TableToGo : MonoBehaviour {
    public Button okButton;
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        // This needs an InputField on the same GameObject.
        if (GetComponent<InputField>().isFocused) {
            if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Return)) {
                // From the last field, Tab or Return hands selection to the OK button.
                okButton.Select();
            }
        }
    }
}
