/*
 * Specializes LWFSprite with PlayerAnimations, adding no members of its own.
 */
using UnityEngine;

public class PlayerLWFSprite : LWFSprite<PlayerAnimations> 
{
    
}
