/*
 * Spawns chasing bubbles on a timer once a room starts it, under its own transform so they sit
 * inside the room hierarchy. After the room's objective is done it spawns faster. On a room reset
 * it stops and clears its timer.
 */
using UnityEngine;
using Zenject;

public class BubbleSpawner : MonoBehaviour, IResetable
{
    [Inject] DiContainer _container;
    [SerializeField] BubbleController _bubblePrefab;
    [SerializeField] float _normalSpawnInterval = 5f;
    [SerializeField] float _roomCompleteSpawnInterval = 3f;
    [SerializeField] bool _isStarted;
    bool _isRoomCompleted;
    float _spawnTimer;

    void Update()
    {
        if (!_isStarted)
        {
            return;
        }
        // The timer starts at 0, so the first spawn comes on the first frame after StartSpawning,
        // unless a reset has set it to the normal interval.
        _spawnTimer -= Time.deltaTime;
        if (_spawnTimer <= 0)
        {
            // Refills with 3 s after the room is done, 5 s before (the inspector defaults).
            _spawnTimer = _isRoomCompleted ? _roomCompleteSpawnInterval : _normalSpawnInterval;
            Debug.Log(_container);
            var bubble = _container.InstantiatePrefab(_bubblePrefab, transform.position, Quaternion.identity, transform).GetComponent<BubbleController>();
            // Spawned bubbles are destroyed on the next room reset.
            bubble.IgnoreReset = true;
        }
    }

    public void Dispose()
    {
    }

    public void ResetObject()
    {
        // After a reset the first bubble comes one normal interval after spawning restarts.
        _spawnTimer = _normalSpawnInterval;
        _isStarted = false;

    }

    public void Setup()
    {
        _isRoomCompleted = false;
    }

    public bool IgnoreReset { get => false; set{} }
    /// <summary>
    /// Any assignment switches to the shorter interval; only Setup clears it.
    /// </summary>
    public bool RoomCompletedMode { set => _isRoomCompleted = true; }

    public void StartSpawning()
    {
        _isStarted = true;
    }
}
