/*
 * Moves a fired projectile in a straight line at a constant velocity each frame.
 */
using UnityEngine;

public class WeaponProjectile : MonoBehaviour
{
    Vector3 _velocity;
    bool _isMoving = false;

    public void Move(Vector3 velocity)
    {
        _velocity = velocity;
        // Turns forward along the flight path; until Move is called the velocity is zero and it
        // stays put.
        transform.LookAt(transform.position + _velocity);
        _isMoving = true;
    }

    void Update()
    {
        transform.position += _velocity * Time.deltaTime;
    }
}
