/*
 * Handles first-person movement, mouse look and shooting for the player. It also runs a fade-out,
 * teleport and fade-in restart when a bubble touches the player. Update buffers jumps, applies
 * gravity and moves the CharacterController, then turns the body and clamps the camera's pitch.
 * Shooting starts a tween-based recoil. RoomController has to set CurrentRoom and ResetPosition
 * before RestartRoom can run.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class Player : MonoBehaviour
{
    [SerializeField] CharacterController _characterController;
    [SerializeField] Transform _cameraTransform;
    [SerializeField] Transform _weaponPivot;
    [SerializeField] Transform _projectileTransform;

    [Inject] GameSettings _gameSettings;
    [Inject] WeaponProjectile _weaponProjectilePrefab;
    [Inject] Image _screenFader;


    Vector2 _smoothV;
    Vector2 _mouseLook;
    /// <summary>
    /// Positive means falling; a jump sets it negative.
    /// </summary>
    float _downwardSpeed = 0;
    bool _isGrounded = false;
    float _jumpTimer;
    float _shootTimer = 0;
    Vector3 _resetPosition;
    Quaternion _resetRotation;
    RoomController _currentRoom;
    bool _isShootanim;

    public RoomController CurrentRoom { set => _currentRoom = value; }
    public Transform ResetPosition
    {
        set
        {
            _resetPosition = value.position;
            _resetRotation = value.rotation;
        }
    }

    void Update()
    {

        if (Application.isFocused)
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }


        _jumpTimer -= Time.deltaTime;
        _shootTimer -= Time.deltaTime;
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Buffers a jump press for 0.2 s, so pressing just before landing still jumps.
            _jumpTimer = 0.2f;
        }
        if (_isGrounded)
        {
            _downwardSpeed = 0;
            if (_jumpTimer > 0)
            {
                _downwardSpeed = -_gameSettings.JumpSpeed;
                _jumpTimer = 0;
            }
        }
        else
        {
            _downwardSpeed += _gameSettings.Gravity * Time.deltaTime;
        }

        // Caps falling speed only; upward speed from a jump is unaffected.
        _downwardSpeed = Mathf.Min(_downwardSpeed, _gameSettings.MaxFallSpeed);

        float strafeMovement = Input.GetAxis("Horizontal") * Time.deltaTime * _gameSettings.StrafeSpeed;
        float walkMovement = Input.GetAxis("Vertical") * Time.deltaTime * _gameSettings.WalkSpeed;
        _characterController.Move(transform.forward * walkMovement + transform.right * strafeMovement + Vector3.down * (_downwardSpeed * Time.deltaTime));
        // Read after Move, which is what updates isGrounded for the next frame.
        _isGrounded = _characterController.isGrounded;


        transform.RotateAround(transform.position, transform.up, Input.GetAxisRaw("Mouse X"));
        _cameraTransform.RotateAround(_cameraTransform.position, _cameraTransform.right, -Input.GetAxisRaw("Mouse Y"));

        var rot = _cameraTransform.localRotation;
        // x is sin(pitch / 2) here: ±0.7071 stops the camera at straight up and down.
        rot.x = Mathf.Clamp(rot.x, -0.7071f, 0.7071f);
        // Recomputing w from x alone keeps the quaternion unit length, which holds while the
        // camera's local rotation is a pure pitch with y and z at zero.
        rot.w = Mathf.Sqrt(1 - rot.x * rot.x);
        _cameraTransform.localRotation = rot;

        if(!_isShootanim){
            // The weapon follows the camera's pitch except while the recoil animation owns it.
            _weaponPivot.localRotation = _cameraTransform.localRotation;
        }

        if (Input.GetMouseButtonDown(0) && _shootTimer < 0f && !_isShootanim)
        {
            _shootTimer = _gameSettings.ShootCooldown;
            // Created under the pivot to take its pose, then detached so it flies independently.
            WeaponProjectile projectile = Instantiate(_weaponProjectilePrefab, _weaponPivot);
            projectile.transform.parent = null;
            projectile.Move(_cameraTransform.forward * _gameSettings.ProjectileSpeed);

            AnimateShooting().Forget();
        }
    }

    async UniTask AnimateShooting()
    {
        _isShootanim = true;
        _projectileTransform.gameObject.SetActive(false);
        
        
        Sequence s = DOTween.Sequence();
        s.Append(_weaponPivot.DOLocalRotate(new Vector3(-35, 0, 0), .1f, RotateMode.Fast));
        s.Append(_weaponPivot.DOLocalMoveZ(-2, .2f));

        await s.AsyncWaitForCompletion().AsUniTask();
        _projectileTransform.gameObject.SetActive(false);

        // The waits add up to the cooldown: 0.3 s of recoil, this delay and the 0.25 s return.
        // With ShootCooldown 3 the delay is 2450 ms.
        await UniTask.Delay((int)(1000*(_gameSettings.ShootCooldown - 0.3f - 0.25f)));

        _projectileTransform.gameObject.SetActive(true);

        _weaponPivot.DOLocalMoveZ(0, .25f).AsyncWaitForCompletion().AsUniTask();

        _isShootanim = false;
    }

    public void Damage()
    {
        Debug.Log("Player contacted a bubble!");
        RestartRoom().Forget();
    }


    public async UniTask RestartRoom()
    {
        // A disabled CharacterController lets the transform be set directly without it overriding
        // the position.
        _characterController.enabled = false;
        await _screenFader.DOColor(Color.black, 1f).AsyncWaitForCompletion().AsUniTask();
        transform.position = _resetPosition;
        transform.rotation = _resetRotation;

        // Resets the room while the screen is black, then restarts it once the fade clears.
        _currentRoom.ResetObject();
        await _screenFader.DOColor(Color.clear, 1f).AsyncWaitForCompletion().AsUniTask();
        _characterController.enabled = true;
        _currentRoom.RunRoom().Forget();
    }


}
