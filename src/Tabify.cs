using UnityEngine;
using UnityEngine.UI;

public class Tabify : MonoBehaviour {
    public InputField nextField; //an inputfield that will take focus when you tab from here
    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        // This needs an InputField on the same GameObject and looks it up every frame.
        if (GetComponent<InputField>().isFocused) { //if this element focus
            // GetKeyDown fires only on the press frame, so a held key moves focus once.
            if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Return)) { //if tab or return pressed
                nextField.ActivateInputField(); //then set focus to next input
            }
        }
    }
}
