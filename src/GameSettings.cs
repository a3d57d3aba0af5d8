/*
 * Holds one asset of tuning values for player movement, shooting and bubble behaviour.
 * CustomInstaller injects it wherever these values are read.
 */
using UnityEngine;

[CreateAssetMenu]
public class GameSettings : ScriptableObject
{
    [Header("Player Controls")]
    public float MaxFallSpeed = 10;
    public float Gravity = 10;
    public float StrafeSpeed = 4;
    public float WalkSpeed = 6;
    /// <summary>
    /// Applied as a negative downward speed, so the player rises at 10 units per second.
    /// </summary>
    public int JumpSpeed = 10;
    public float ProjectileSpeed = 50;
    /// <summary>
    /// Seconds between shots; Player's shoot animation delay also depends on it.
    /// </summary>
    public float ShootCooldown = 3;
    
    [Header("Bubble Controls")]
    public float BubbleStartSpeed = 1f;
    public float BubbleChaseForce = 1f;
    public float BubbleMaxSpeed = 5f;
    public int BubbleMultiplyCount = 3;
    public float BubbleActivateTime = 1f;
    
    
}
