/*
 * Spawns an enemy bubble that fades in, steers toward the player and splits when a projectile hits
 * it. Awake gives it a random planar direction and then calls Setup, which stores that start state
 * and runs ActivateAsync. ActivateAsync keeps the renderer hidden for a second and then grows it
 * in; Update and OnTriggerEnter do nothing while the renderer is hidden. A hit spawns child
 * bubbles and starts DisableAsync. A room reset either destroys the bubble or puts it back to its
 * stored state.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using Zenject;

public class BubbleController : MonoBehaviour, IResetable
{
    [SerializeField] Rigidbody _rigidbody;
    [SerializeField] BubbleController _childBubblePrefab;
    [SerializeField] Transform _bubbleRenderer;
    [SerializeField] Collider _collider;
    [SerializeField] ParticleSystem particles;
    [Inject] DiContainer _container;
    [Inject] GameSettings _gameSettings;
    [Inject] Player _player;

    Vector3 _initialPosition;
    Vector3 _initialVelocity;
    bool _ignoreReset;
    /// <summary>
    /// Set by Setup; until then ResetObject and OnTriggerEnter do nothing.
    /// </summary>
    bool _isSet = false;

    // Objects like the close spawned onces should not reset
    public bool IgnoreReset { 
        get => _ignoreReset; 
        set => _ignoreReset = value; 
    }

    // --- Unity / Zenject Lifecycle ---
    void Awake()
    {
        SetStartDirection(UnityEngine.Random.insideUnitCircle.normalized);
        // Setup runs after SetStartDirection, so the random velocity is the one a reset restores.
        Setup();
    }
    void SetStartDirection(Vector3 direction)
    {
        _rigidbody.velocity = direction * _gameSettings.BubbleStartSpeed;
    }
    
    void Update()
    {
        // While hidden (disabled, or in the first second of activation) the bubble neither steers
        // nor is clamped.
        if (!_bubbleRenderer.gameObject.activeSelf)
        {
            return;
        }
        // Steers toward a point one unit above the player's origin, adding up to BubbleChaseForce
        // of speed per second.
        _rigidbody.velocity += (_player.transform.position + Vector3.up - transform.position).normalized * (Time.deltaTime * _gameSettings.BubbleChaseForce);

        // Comparing squared values avoids a square root; with BubbleMaxSpeed 5 the limit is a
        // sqrMagnitude of 25.
        if (_rigidbody.velocity.sqrMagnitude > _gameSettings.BubbleMaxSpeed * _gameSettings.BubbleMaxSpeed)
        {
            _rigidbody.velocity = _rigidbody.velocity.normalized * _gameSettings.BubbleMaxSpeed;
        }
    }
    
    // --- Gameplay Interactions ---
    public void Damage(Transform damagingObject)
    {
        // Multply if i have prefab
        if (_childBubblePrefab != null)
        {
            for (int i = 0; i < _gameSettings.BubbleMultiplyCount; i++)
            {
                // Spreads children evenly around a circle; with BubbleMultiplyCount 3 the angles
                // are 0°, 120° and 240°.
                float angle = i * (360f / _gameSettings.BubbleMultiplyCount) * Mathf.Deg2Rad;
                // The hitter's right and up axes are orthonormal, so direction has unit length and
                // each child starts one unit from the centre, in the hitter's facing plane.
                var direction = Mathf.Cos(angle) * damagingObject.right + Mathf.Sin(angle) * damagingObject.up;
                var go = _container.InstantiatePrefab(_childBubblePrefab.gameObject, transform.position + direction, Quaternion.identity, transform.parent);
                var bubble = go.GetComponent<BubbleController>();
                // Children are destroyed by the next room reset instead of being restored.
                bubble.IgnoreReset = true;
                // Overwrites the random velocity the child's own Awake gave it.
                bubble.SetStartDirection(direction);
            }
        }

        DisableAsync().Forget();
    }
    async UniTask DisableAsync()
    {
        // Disables the hit at once; the GameObject stays active for the 3-second delay.
        _collider.enabled = false;
        _bubbleRenderer.gameObject.SetActive(false);
        _rigidbody.velocity = Vector3.zero;
        particles.Stop();
        await UniTask.Delay(3000);

        // Unless a reset has brought it back, or it is destroyed, meanwhile.
        if (this != null && !_collider.enabled)
        {
            gameObject.SetActive(false);
        }
    }
    void OnTriggerEnter(Collider other)
    {
        // Hits before Setup, or while hidden, are ignored.
        if (!_isSet)
        {
            return;
        }
        if (!_bubbleRenderer.gameObject.activeSelf)
        {
            return;
        }
        if (other.transform.GetComponent<WeaponProjectile>() != null)
        {
            Damage(other.transform);
            return;
        }
    }
    
    void OnCollisionEnter(Collision other)
    {
        Player player = other.transform.GetComponentInParent<Player>();
        if (player != null)
        {
            player.Damage();
        }
    }

    async UniTask ActivateAsync(){
        particles.Play();   
        // GhostEnemy marks the bubble while it fades in; it becomes Enemy only once the scale
        // tween ends.
        gameObject.layer = LayerMask.NameToLayer("GhostEnemy");
        _bubbleRenderer.gameObject.SetActive(false);
        // The collider is live during the hidden second, but OnTriggerEnter ignores projectiles
        // until the renderer shows.
        _collider.enabled = true;
        await UniTask.Delay(1000);
        if (this == null)
        {
            return;
        }
        _bubbleRenderer.gameObject.SetActive(true);
        // Change the Material Color
        var renderer = _bubbleRenderer.GetComponent<Renderer>();
        // Fades alpha from 0 to the material's own colour while the scale tween runs.
        Color targetColor = renderer.material.color;
        Color fromColor = targetColor;
        fromColor.a = 0;
        renderer.material.DOColor(targetColor, _gameSettings.BubbleActivateTime)
            .From(fromColor);

        // Change the object scale
        await _bubbleRenderer
            .DOScale(1, _gameSettings.BubbleActivateTime)
            .From(0)
            .SetEase(Ease.OutBack,3)
            .AsyncWaitForCompletion()
            .AsUniTask();

        // Unity's null check catches a bubble destroyed during the awaits, e.g. by a reset.
        if (this == null)
        {
            return;
        }
        gameObject.layer = LayerMask.NameToLayer("Enemy");
    }

    public void ResetObject()
    {
        // Spawned bubbles are destroyed instead of restored.
        if(_ignoreReset)
        {
            Destroy(gameObject);
            return;
        }
        if (!_isSet)
        {
            return;
        }
        // Restores the velocity and local position captured by Setup, then replays the fade-in.
        _rigidbody.velocity = _initialVelocity;
        transform.localPosition = _initialPosition;
        gameObject.SetActive(true);
        _bubbleRenderer.gameObject.SetActive(true);
        gameObject.layer = LayerMask.NameToLayer("GhostEnemy");
        ActivateAsync().Forget();
    }

    public void Setup()
    {
        _isSet = true;
        _initialVelocity = _rigidbody.velocity;
        _initialPosition = transform.localPosition;
        ActivateAsync().Forget();
    }
    
    public void Dispose()
    {
        Destroy(gameObject);
    }
}
