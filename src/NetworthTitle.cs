/*
 * Shows the player's networth title and a bar for progress toward the next power of ten, and plays
 * a rank-up sequence when the exponent index changes. Nothing updates until the game-loaded event,
 * which sets the title without any celebration and then recalculates every half second. A rank-up
 * awards diamonds, hides the bar and plays the player and effect animations. The player's Start
 * and End completion events first shrink the title and then restore the normal layout.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworthTitle : MonoBehaviour
{
    private void Awake()
    {
        Singleton<GameController>.instance.GameLoadedDelegate += new System.Action<bool, bool>(this.GameLoadedHandler);
        this.playerLWF.animationCompleteDelegate += new System.Action<string>(this.AnimationCompleteHandler);
    }

    /// <summary>
    /// The bar fill shows progress inside the current power of ten. The fill is networth minus
    /// 10^index, divided by 10^(index+1) minus 10^index. For index 3 and a networth of 5500, the
    /// fill is 4500/9000 = 0.5. At the top title the bar is always full.
    /// </summary>
    private void CalculateNetworth(bool isInit)
    {
        double num = 0.0;
        // The exponent is truncated to an int and capped at ServerVarsModel.maxPlayerTitleIndex.
        int index = (int) Singleton<AchievementModel>.instance.GetMaxNetworthExponentDouble();
        if (index >= ServerVarsModel.maxPlayerTitleIndex)
        {
            index = ServerVarsModel.maxPlayerTitleIndex;
            num = 1.0;
        }
        else
        {
            double num3 = System.Math.Pow(10.0, (double) (index + 1));
            double num4 = System.Math.Pow(10.0, (double) index);
            double num5 = Singleton<AchievementModel>.instance.statsMaxNetworth - num4;
            // A negative numerator becomes 0.01, so the fill stays near zero instead of going
            // negative. For index 3 that gives 0.01/9000.
            if (num5 < 0.0)
            {
                num5 = 0.01;
            }
            // Only reached for index -2 or lower, where 10^(index+1) falls below one.
            if (num3 < 1.0)
            {
                num3 = 1.0;
            }
            num = num5 / (num3 - num4);
            if (num > 1.0)
            {
                num = 1.0;
            }
        }
        this.barFill.transform.localScale = new Vector3((float) num, 1f, 1f);
        // On the first call the title is set without RankUp. After that, only a change of index
        // updates the title and triggers RankUp.
        if (isInit)
        {
            this.currentTitleIndex = index;
            this.UpdateTitle(this.currentTitleIndex);
        }
        else if (this.currentTitleIndex != index)
        {
            this.currentTitleIndex = index;
            this.UpdateTitle(this.currentTitleIndex);
            this.RankUp();
        }
    }

    private void GameLoadedHandler(bool isNewGame, bool isNewWorld)
    {
        this.CalculateNetworth(true);
        // Repeats every half second, starting half a second after the load.
        base.InvokeRepeating("RepeatCalculate", 0.5f, 0.5f);
    }

    private void OnDestroy()
    {
        Singleton<GameController>.instance.GameLoadedDelegate -= new System.Action<bool, bool>(this.GameLoadedHandler);
    }

    private void PulseTitle()
    {
        // Grows to 1.5 and back to 1, then calls itself again. Nothing in the pulse ends the loop;
        // AnimationCompleteHandler stops the title's tweens.
        GHTool.ScaleTo(this.titleText.gameObject, Vector3.one * 1.5f, 0.1f, 0f, LeanTweenType.easeSpring, delegate {
            GHTool.ScaleTo(this.titleText.gameObject, Vector3.one, 0.2f, 0f, LeanTweenType.easeSpring, delegate {
                this.PulseTitle();
            });
        });
    }

    private void RankUp()
    {
        // The diamond reward animates from the progress bar's position. The bar is then hidden and
        // the title lowered by 20 units while the animations play.
        int newTitleDiamond = Singleton<IAPModel>.instance.GetNewTitleDiamond();
        Singleton<IAPModel>.instance.AddDiamondsWithAnimation(newTitleDiamond, DiamondTransactionType.Networth, this.progressBar.transform.position);
        this.playerLWF.gameObject.SetActive(true);
        this.effectLWF.gameObject.SetActive(true);
        this.progressBar.gameObject.SetActive(false);
        this.titleText.GetComponent<RectTransform>().anchoredPosition = Vector3.down * 20f;
        this.playerLWF.PlayAnimation(NetworkPlayerAnim.Start, LWFAnimationClipType.PlayOnce, 0);
        this.playerLWF.QueueAnimation(NetworkPlayerAnim.End, LWFAnimationClipType.PlayOnce, 0);
        this.effectLWF.PlayAnimation(NetworkEffectAnim.Start, LWFAnimationClipType.PlayOnce, 0);
        this.effectLWF.QueueAnimation(NetworkEffectAnim.End, LWFAnimationClipType.PlayOnce, 0);
        this.psEffect.Play();
        this.PulseTitle();
    }

    private void RepeatCalculate()
    {
        this.CalculateNetworth(false);
    }

    private void Start()
    {
        this.playerLWF.gameObject.SetActive(false);
        this.effectLWF.gameObject.SetActive(false);
    }

    private void UpdateTitle(int index)
    {
        this.titleText.text = Singleton<PlayerModel>.instance.GetCurrentTitle();
    }

    private void AnimationCompleteHandler(string anim)
    {
        // Only playerLWF reports completion here. After Start, the pulse is stopped and the title
        // shrinks to zero. After End, the scale, position, bar and sprite visibility return to
        // their state before RankUp.
        if (anim == "Start")
        {
            GHTool.StopTween(this.titleText.gameObject);
            GHTool.ScaleTo(this.titleText.gameObject, Vector3.zero, 0.3f);
        }
        else if (anim == "End")
        {
            GHTool.StopTween(this.titleText.gameObject);
            this.titleText.transform.localScale = Vector3.one;
            this.titleText.GetComponent<RectTransform>().anchoredPosition = (Vector2) Vector3.zero;
            this.progressBar.gameObject.SetActive(true);
            this.playerLWF.gameObject.SetActive(false);
            this.effectLWF.gameObject.SetActive(false);
        }
    }

    public Text titleText;
    public Image progressBar;
    public Image barFill;
    public NetworthPlayerLWFSprite playerLWF;
    public NetworthEffectLWFSprite effectLWF;
    public ParticleSystem psEffect;
    private int currentTitleIndex;
    private const float DELTA_TIME = 0.5f;
}
