/*
 * Thin panel over an InputField and its placeholder Text, passing values straight through. A
 * SetMaxLength default of 0 means no character limit for InputField.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextInputPanelScript : PanelScript {

    public InputField inputField;

    public Text placeHolderText;

    public void SetText(string text = "")
    {
        inputField.text = text;
    }

    public void SetPlaceHolderText(string text = "")
    {
        placeHolderText.text = text;
    }

    public void SetMaxLength(int newLength = 0)
    {
        inputField.characterLimit = newLength;
    }

    public string GetText()
    {
        return inputField.text;
    }

}
