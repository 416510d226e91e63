/*
 * Binds the LWF sprite base to the war news animation set.
 */
using UnityEngine;

public class WarNewsLWFSprite : LWFSprite<WarNewsAnimations>
{

}
