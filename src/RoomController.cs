/*
 * Runs one room of a chain: it waits until the player touches the objective, then opens the exit
 * door. When the player passes the exit it closes the door and hands over to the next room. A run
 * counter lets a reset or restart end an in-progress RunRoom after any await. ResetObject restores
 * the objective, door, spawners and bubbles, and hides the next room.
 */
using System;
using Cysharp.Threading.Tasks;
using R3;
using R3.Triggers;
using UnityEngine;
using Zenject;


public class RoomController : MonoBehaviour, IResetable
{
    [Inject] Player _player;
    [SerializeField] bool _isFirstRoom = false;
    [SerializeField] Collider _objectiveGameObject;
    [SerializeField] BubbleSpawner[] _bubbleSpawners;
    [SerializeField] Door _exitDoor;
    [SerializeField] RoomController _nextRoom;
    [SerializeField] Transform _roomCheckpointPosition;
    /// <summary>
    /// Each RunRoom takes a new number; a run that finds the counter changed returns.
    /// </summary>
    int _currentRun;
    DisposableBag _disposables;
    void Start()
    {
        _bubbleSpawners = GetComponentsInChildren<BubbleSpawner>();
        // Touching the objective hides it, which ends the wait loop in RunRoom.
        _objectiveGameObject.OnTriggerEnterAsObservable()
            .Where(other => other.GetComponent<Player>() != null)
            .Subscribe(_ => _objectiveGameObject.gameObject.SetActive(false))
            .AddTo(ref _disposables);
        if (_isFirstRoom)
        {
            RunRoom().Forget();
        }
        else
        {
            // Rooms other than the first stay inactive until the room before them activates them.
            gameObject.SetActive(false);
        }
    }

    public async UniTask RunRoom()
    {
        // Example: run 1 is waiting; ResetObject makes the counter 2, so run 1 returns;
        // RestartRoom's RunRoom then takes 3.
        int run = ++_currentRun;
        _player.CurrentRoom = this;
        Debug.Log(gameObject.name + " is running.", gameObject);
        foreach (var item in _bubbleSpawners)
        {
            item.StartSpawning();
        }
        _player.ResetPosition = _roomCheckpointPosition;
        Debug.Log("Waiting for Objective", gameObject);

        while (_objectiveGameObject.gameObject.activeSelf)
        {
            await UniTask.Yield(PlayerLoopTiming.Update);
            // ResetObject and a restart each end this run; the loop then ends so the restart call
            // can run the room again fresh.
            if (run != _currentRun)
            {
                return;
            }
        }
        Debug.Log("Objective collected", gameObject);
        if (_nextRoom != null)
        {
            // Activates the next room ahead of time so the player can see it through the open
            // door.
            _nextRoom.ResetObject();
            _nextRoom.gameObject.SetActive(true);
        }
        await _exitDoor.Open();
        if (run != _currentRun)
        {
            return;
        }
        foreach (var item in _bubbleSpawners)
        {
            item.RoomCompletedMode = true;
        }
        // Waits for the player to enter the exit trigger once.
        await _exitDoor.OnExit.Take(1).FirstAsync().AddTo(ref _disposables);

        if (run != _currentRun)
        {
            return;
        }
        Debug.Log("Room Exit triggered", gameObject);
        await _exitDoor.Close();

        if (_nextRoom != null)
        {
            _nextRoom.RunRoom().Forget();
        }
        // Disposes the subscriptions, including the objective trigger, and deactivates this room.
        Dispose();
    }


    public void Dispose()
    {
        _disposables.Dispose();
        gameObject.SetActive(false);
    }

    public void ResetObject()
    {
        // Invalidates any RunRoom in progress.
        _currentRun++;
        _objectiveGameObject.gameObject.SetActive(true);
        _exitDoor.ResetObject();
        foreach (var item in _bubbleSpawners)
        {
            item.ResetObject();
        }

        // Includes inactive bubbles so disabled ones come back too.
        var bubbles = GetComponentsInChildren<BubbleController>(true);
        foreach (var item in bubbles)
        {
            item.ResetObject();
        }
        if (_nextRoom == null)
        {
            return;
        }
        _nextRoom.gameObject.SetActive(false);
    }

    public void Setup()
    {
    }

    public bool IgnoreReset { get => false; set{} }
}
