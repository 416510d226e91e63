/// <summary>
/// LWF sprite whose animations are named by NetworkPlayerAnim values.
/// </summary>
public class NetworthPlayerLWFSprite : LWFSprite<NetworkPlayerAnim>
{
}
