/*
 * Swaps a menu button between its plain and highlighted sprites, moving the highlight background
 * in or out and tweening the highlighted icon's scale. Awake starts every button unhighlighted
 * without animation, and MenuBar calls SetHighlight as tabs open and close.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuBarButton : MonoBehaviour
{
    private void Awake()
    {
        this.SetHighlight(false, false);
    }

    /// <summary>
    /// Highlighting swaps the sprites at once and then animates. Unhighlighting keeps the highlight
    /// sprites visible until the scale-down tween completes, and only then restores the plain
    /// sprites. Without animation, the swap and the scale reset happen immediately. Running tweens
    /// on both highlight objects are stopped before new ones start.
    /// </summary>
    public void SetHighlight(bool isHighlighted, bool useAnimation = true)
    {
        if (isHighlighted)
        {
            this.iconSprite.SetActive(false);
            this.bgSprite.SetActive(false);
            this.iconHighlightSprite.SetActive(true);
            this.bgHighlightSprite.SetActive(true);
            GHTool.StopTween(this.bgHighlightSprite);
            GHTool.MoveIn(this.bgHighlightSprite, useAnimation);
            GHTool.StopTween(this.iconHighlightSprite);
            if (useAnimation)
            {
                GHTool.ScaleTo(this.iconHighlightSprite, this.activeScale, this.uiLoc.animDuration, LeanTweenType.easeSpring);
            }
            else
            {
                this.iconHighlightSprite.transform.localScale = this.activeScale;
            }
        }
        else
        {
            GHTool.StopTween(this.bgHighlightSprite);
            GHTool.StopTween(this.iconHighlightSprite);
            GHTool.MoveOut(this.bgHighlightSprite, useAnimation, false, null);
            if (useAnimation)
            {
                GHTool.ScaleTo(this.iconHighlightSprite, this.inactiveScale, this.uiLoc.animDuration, 0f, LeanTweenType.linear, delegate {
                    this.bgSprite.SetActive(true);
                    this.bgHighlightSprite.SetActive(false);
                    this.iconSprite.SetActive(true);
                    this.iconHighlightSprite.SetActive(false);
                });
            }
            else
            {
                this.bgSprite.SetActive(true);
                this.bgHighlightSprite.SetActive(false);
                this.iconSprite.SetActive(true);
                this.iconHighlightSprite.SetActive(false);
                this.iconHighlightSprite.transform.localScale = this.inactiveScale;
            }
        }
        // Stored at once, even while an unhighlight tween is still running, so ToggleHighlight
        // flips from the requested state.
        this.isHighlighted = isHighlighted;
    }

    public void ToggleHighlight()
    {
        this.SetHighlight(!this.isHighlighted, true);
    }

    public GameObject bgSprite;
    public GameObject bgHighlightSprite;
    public GameObject iconSprite;
    public GameObject iconHighlightSprite;
    public UILocationInfo uiLoc;
    private bool isHighlighted;
    /// <summary>
    /// Both scales default to one, so the icon does not resize unless the Inspector sets other
    /// values.
    /// </summary>
    public Vector2 inactiveScale = Vector2.one;
    public Vector2 activeScale = Vector2.one;
}
