/*
 * A text toast that destroys its own GameObject after the given delay, five seconds by default,
 * once InitWithText is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class Notification : MonoBehaviour
{
    private void DestroySoon()
    {
        UnityEngine.Object.Destroy(base.gameObject);
    }

    public void InitWithText(string iText, float iDestroyTime = 5f)
    {
        this.SetText(iText);
        base.Invoke("DestroySoon", iDestroyTime);
    }

    private void SetText(string iText)
    {
        this.text.text = iText;
    }

    public Text text;
    public Image background;
}
