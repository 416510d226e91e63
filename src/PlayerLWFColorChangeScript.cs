/*
 * Binds the shared LWF colour change logic to the player sprite type.
 */
using UnityEngine;

public class PlayerLWFColorChangeScript : LWFColorChangeScript<PlayerLWFSprite>
{

}
