/*
 * Slides a door along its local Y axis to open or close a room exit. It also reports when the
 * player enters the exit trigger. Awake records the door's start position, and a reset returns it
 * there closed.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using R3;
using R3.Triggers;
using UnityEngine;

public class Door : MonoBehaviour, IResetable
{
    [SerializeField] Transform _doorTransform;
    [SerializeField] Collider _playerBlockingCollider;
    [SerializeField] Collider _exitTrigger;
    [SerializeField] float _doorSlideRange = 20;
    Vector3 _doorPosition;

    public bool IgnoreReset { get;  set; }

    bool _isSet = false;
    /// <summary>
    /// Each access builds a new observable, filtered to colliders that carry a Player.
    /// </summary>
    public Observable<Collider> OnExit => _exitTrigger.OnTriggerEnterAsObservable().Where(other => other.GetComponent<Player>() != null);
    void Awake()
    {
        Setup();
    }

    public async UniTask Open()
    {
        // Lowers the door by the slide range over one second, relative to where it stands; the
        // player stays blocked until the motion ends.
        await _doorTransform.DOLocalMoveY(-_doorSlideRange, 1)
            .SetRelative()
            .AsyncWaitForCompletion()
            .AsUniTask();
        _playerBlockingCollider.enabled = false;
    }

    public async UniTask Close()
    {
        // Blocks the player at once, before the 0.25 s slide back up.
        _playerBlockingCollider.enabled = true;
        await _doorTransform.DOLocalMoveY(_doorSlideRange, 0.25f)
            .SetRelative()
            .AsyncWaitForCompletion()
            .AsUniTask();
    }

    public void Dispose()
    {
    }


    public void ResetObject()
    {
        if (!_isSet)
        {
            return;
        }
        // Snaps back to the world position captured in Setup and cancels any open state.
        _doorTransform.position = _doorPosition;
        _playerBlockingCollider.enabled = true;
    }

    public void Setup()
    {
        _doorPosition = _doorTransform.position;
        _isSet = true;
    }
}
