/// <summary>
/// LWF sprite whose animations are named by NetworkEffectAnim values.
/// </summary>
public class NetworthEffectLWFSprite : LWFSprite<NetworkEffectAnim>
{
}
