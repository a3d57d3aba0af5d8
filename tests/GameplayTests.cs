/*
 * Exercises the example scene end to end. Each fact gets its own freshly built scene, drives it by
 * writing the static Input and Application values and advancing time with Run or Walk, then checks
 * private state through reflection. The accessor properties below search the room again on every
 * read, so they see children spawned or removed since the last read. Parallel runs are disabled
 * for the assembly because every test shares static input, cursor and time state.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static ExampleScene;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What the example scene does, then the rules and error paths it rests on.
public class GameplayTests
{
    /// <summary>
    /// xunit creates a new class instance for each fact, so this initializer gives every test its
    /// own Build() result.
    /// </summary>
    readonly ExampleScene scene = Build();
    Transform Camera => Get<Transform>(Player, "_cameraTransform");
    Player Player => scene.Player;
    Door Door => scene.Room1.GetComponentsInChildren<Door>()[0];
    BubbleSpawner Spawner => scene.Room1.GetComponentsInChildren<BubbleSpawner>()[0];
    Transform Objective => Get<Collider>(scene.Room1, "_objectiveGameObject").transform;
    /// <summary>
    /// Filtering on the direct parent keeps only the children of a split, which sit right under the
    /// room.
    /// </summary>
    BubbleController[] Split => Spawned(scene.Room1).Where(b => b.transform.parent == scene.Room1.transform).ToArray();
    /// <summary>
    /// Inactive objects are included so the placed bubble is still found after it is hidden; Single
    /// throws unless exactly one bubble in the room has IgnoreReset false.
    /// </summary>
    BubbleController Placed => scene.Room1.GetComponentsInChildren<BubbleController>(true).Single(b => !b.IgnoreReset);

    /// <summary>
    /// Reads a non-public instance field declared on the runtime type; a wrong name makes GetField
    /// return null and GetValue throw, and a wrong T fails the cast.
    /// </summary>
    static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    static Rigidbody Body(BubbleController bubble) => Get<Rigidbody>(bubble, "_rigidbody");
    static bool Shown(BubbleController bubble) => Get<Transform>(bubble, "_bubbleRenderer").gameObject.activeSelf;
    /// <summary>
    /// Bubbles created at run time carry IgnoreReset, which is how they are told apart from the
    /// placed one.
    /// </summary>
    static BubbleController[] Spawned(RoomController room) => room.GetComponentsInChildren<BubbleController>(true).Where(b => b.IgnoreReset).ToArray();
    static WeaponProjectile[] Projectiles() => Object.FindObjectsOfType<WeaponProjectile>();
    /// <summary>
    /// Compares the distance between the vectors, not each component, against the tolerance.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) => Assert.InRange((expected - actual).magnitude, 0, tolerance);

    static void Shoot()
    {
        Input.buttonsPressed.Add(0);
        // The press only takes effect once the scene is run, so each shot includes 0.1 s of play.
        Run(0.1f);
    }

    static void Move(BubbleController bubble, Vector3 position)
    {
        bubble.transform.position = position;
        // Zeroing the velocity stops the bubble from carrying its old motion away from the new
        // spot.
        Body(bubble).velocity = Vector3.zero;
    }

    [Fact]
    public void SceneBindingsAreInjectedAlsoIntoBubblesSpawnedLater()
    {
        Assert.Same(scene.ProjectilePrefab, Get<WeaponProjectile>(Player, "_weaponProjectilePrefab"));
        Assert.Same(scene.ScreenFader, Get<Image>(Player, "_screenFader"));
        Run(0.1f);
        // After 0.1 s the spawner has made exactly one bubble, and its _player field must be the
        // scene's player.
        Assert.Same(Player, Get<Player>(Spawned(scene.Room1).Single(), "_player"));
    }

    [Fact]
    public void AxesMoveAndTurnThePlayerAndFocusLocksTheCursor()
    {
        Input.axes["Horizontal"] = 1;
        Walk(0.5f);
        Near(new Vector3(2, 0, 3), Player.transform.position);
        Input.axes["Mouse X"] = 90;
        Input.axes["Mouse Y"] = 30;
        Run(0.02f);
        // A Mouse X of 90 in a single 0.02 s step turns the player a quarter turn, so forward
        // becomes +x.
        Near(Vector3.right, Player.transform.forward);
        // A Mouse Y of 30 tilts the camera so that forward.y is 0.5, the sine of 30 degrees.
        Assert.Equal(0.5f, Camera.forward.y, 3);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Application.isFocused = false;
        Run(0.1f);
        Application.isFocused = true;
        // After losing focus the cursor is unlocked and the camera's forward.y reads 1.
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal(1, Camera.forward.y, 3);
    }

    [Fact]
    public void SpaceJustBeforeLandingJumpsAndFallingIsCapped()
    {
        Input.keysPressed.Add(KeyCode.Space);
        Run(1.9f);
        // This second press comes 1.9 s after the first jump, while the player is still airborne,
        // and still makes the player jump again, reaching 2 to 4 units high.
        Input.keysPressed.Add(KeyCode.Space);
        Run(0.5f);
        Assert.InRange(Player.transform.position.y, 2, 4);
        Player.transform.position = new Vector3(0, 100, 0);
        Run(3);
        float height = Player.transform.position.y;
        Run(1);
        // After 3 s of falling from 100 the speed is at its cap, so the next second drops exactly
        // MaxFallSpeed.
        Assert.Equal(scene.Settings.MaxFallSpeed, height - Player.transform.position.y, 2);
    }

    [Fact]
    public void LeftClickFiresOneShotAndKicksTheWeaponBackUntilTheCooldownEnds()
    {
        var pivot = Get<Transform>(Player, "_weaponPivot");
        var model = Get<Transform>(Player, "_projectileTransform").gameObject;
        Shoot();
        // The projectile has no parent, so it does not follow the player.
        Assert.Null(Projectiles().Single().transform.parent);
        Run(0.3f);
        Assert.Equal(-2, pivot.localPosition.z);
        Assert.False(model.activeSelf);
        // About 2.85 s after the first shot the weapon model is visible again, yet the Shoot below
        // still adds no projectile.
        Run(2.45f);
        // The animation has ended; the cooldown has not.
        Assert.True(model.activeSelf);
        Shoot();
        Assert.Single(Projectiles());
        Run(0.2f);
        // 0.2 s later the pivot is back at z 0.
        Assert.Equal(0, pivot.localPosition.z);
        // With a cooldown shorter than the animation, the animation holds the next shot.
        scene.Settings.ShootCooldown = 0.1f;
        Shoot();
        Run(0.1f);
        Shoot();
        // The first shot fires, the second comes 0.1 s later inside the animation and is held, so
        // the count rises from one to two.
        Assert.Equal(2, Projectiles().Length);
    }

    [Fact]
    public void ProjectileFliesStraightAlongTheCameraAtProjectileSpeed()
    {
        Input.axes["Mouse X"] = 30;
        Input.axes["Mouse Y"] = 10;
        Run(0.02f);
        // Clearing the axes stops the camera from turning while the shot is taken.
        Input.axes.Clear();
        Shoot();
        var forward = Camera.forward;
        var projectile = Projectiles().Single().transform;
        Near(forward, projectile.forward);
        var before = projectile.position;
        Run(0.02f);
        // One step moves the projectile ProjectileSpeed times DeltaTime along the camera's forward
        // direction.
        Near(before + forward * (scene.Settings.ProjectileSpeed * DeltaTime), projectile.position);
    }

    [Fact]
    public void BubbleSpawnsInAsAGhostThenChasesThePlayerUpToMaxSpeed()
    {
        var bubble = Placed;
        Run(0.9f);
        Assert.False(Shown(bubble));
        Assert.Equal(LayerMask.NameToLayer("GhostEnemy"), bubble.gameObject.layer);
        Run(1.2f);
        Assert.Equal(LayerMask.NameToLayer("Enemy"), bubble.gameObject.layer);
        var velocity = Body(bubble).velocity;
        // The pull aims one unit above the player's position, as a unit direction scaled by
        // DeltaTime per step.
        var pull = (Player.transform.position + Vector3.up - bubble.transform.position).normalized * DeltaTime;
        Run(0.02f);
        Near(velocity + pull, Body(bubble).velocity, 1e-4f);
        // The speed clamp keeps the direction.
        Body(bubble).velocity = new Vector3(20, 0, 0);
        Run(0.02f);
        // A velocity of (20, 0, 0) comes back as (5, 0, 0): the length is cut and the direction
        // kept.
        Near(new Vector3(5, 0, 0), Body(bubble).velocity, 0.02f);
    }

    [Fact]
    public void ShotBubbleSplitsIntoChildrenOnACircleAndDiesButNotWhileSpawningIn()
    {
        var bubble = Placed;
        var spot = new Vector3(100, 1, 3);
        // Away from the other bubbles.
        Player.transform.position = new Vector3(100, 0, 0);
        Move(bubble, spot);
        Shoot();
        // A shot while the bubble is still spawning in makes no children.
        Assert.Empty(Split);
        // Parking the bubble far away lets 3 s pass without it touching the player.
        Move(bubble, spot * 50);
        Run(3);
        Move(bubble, spot);
        Shoot();
        var children = Split;
        Assert.Equal(3, children.Length);
        Near(Body(children[1]).velocity, (children[1].transform.position - spot).normalized);
        // Three children move away from the hit spot at unit speed, and their velocities cancel
        // out.
        Near(Vector3.zero, children.Aggregate(Vector3.zero, (sum, child) => sum + Body(child).velocity));
        Assert.False(Get<Collider>(bubble, "_collider").enabled || Shown(bubble) || Get<ParticleSystem>(bubble, "particles").isPlaying);
        // Moving the player away keeps the children from touching it while the dead bubble's timer
        // runs.
        Player.transform.position = new Vector3(-100, 0, 0);
        Run(2.8f);
        Assert.True(bubble.gameObject.activeSelf);
        Run(0.2f);
        // The hit bubble stays active for about 3 s after the shot, then is deactivated.
        Assert.False(bubble.gameObject.activeSelf);
        // A bubble with no child prefab only dies.
        children[0].Damage(Player.transform);
        // Damaging a child creates no new children, so the count stays at 3.
        Assert.Equal(3, Split.Length);
    }

    [Fact]
    public void BubbleTouchingThePlayerFadesOutAndRestartsTheRoomFromItsStartStateAtItsCheckpoint()
    {
        var placed = Placed;
        var start = placed.transform.localPosition;
        var startVelocity = Body(placed).velocity;
        var panel = Get<Transform>(Door, "_doorTransform");
        Walk(1);
        Run(1.5f);
        Move(placed, Player.transform.position + new Vector3(0, 1, 3));
        Shoot();
        // The first child is moved onto the player, and that contact starts the fade and the
        // reset.
        Move(Spawned(scene.Room1)[0], Player.transform.position + Vector3.up);
        Run(0.5f);
        // Half a second into the fade the alpha is between 0.5 and 0.99.
        Assert.InRange(scene.ScreenFader.color.a, 0.5f, 0.99f);
        Run(0.6f);
        // About 1.1 s after the hit the room is back in its start state: player at the origin,
        // objective shown, door closed, spawner stopped with its timer at 5, run-time bubbles
        // removed and room 2 inactive.
        Near(Vector3.zero, Player.transform.position);
        Assert.True(Objective.gameObject.activeSelf);
        Near(new Vector3(0, 2, 12), panel.position);
        Assert.True(Get<Collider>(Door, "_playerBlockingCollider").enabled);
        Assert.Equal((false, 5f), (Get<bool>(Spawner, "_isStarted"), Get<float>(Spawner, "_spawnTimer")));
        Near(start, placed.transform.localPosition, 0.2f);
        Near(startVelocity, Body(placed).velocity);
        Assert.Empty(Spawned(scene.Room1));
        Assert.False(scene.Room2.gameObject.activeSelf);
        Run(1);
        // A second later the fade is clear, movement is re-enabled and the spawner has started
        // again.
        Assert.Equal(Color.clear, scene.ScreenFader.color);
        Assert.True(Get<CharacterController>(Player, "_characterController").enabled);
        Assert.True(Get<bool>(Spawner, "_isStarted"));
        // A hit before the reset doesn't hide the bubble later.
        Run(1);
        Assert.True(placed.gameObject.activeSelf);
    }

    [Fact]
    public void StartedSpawnerSpawnsAtOnceThenEachIntervalShorterOnceTheRoomIsComplete()
    {
        Walk(1);
        // Far from the bubbles.
        Player.transform.position = new Vector3(0, 0, -100);
        Run(3.9f);
        // The first bubble appears as soon as the spawner starts, the second about 4 s in, and the
        // third 3 s after that.
        Assert.Single(Spawned(scene.Room1));
        Run(0.2f);
        Assert.Equal(2, Spawned(scene.Room1).Length);
        Run(2.8f);
        Assert.Equal(2, Spawned(scene.Room1).Length);
        Run(0.2f);
        Assert.Equal(3, Spawned(scene.Room1).Length);
    }

    [Fact]
    public void CollectingTheObjectiveOpensTheDoorAndTheExitLeadsIntoTheNextRoomButNotForBubbles()
    {
        var panel = Get<Transform>(Door, "_doorTransform");
        var blocking = Get<Collider>(Door, "_playerBlockingCollider");
        Move(Placed, Objective.position);
        Run(0.1f);
        // A bubble at the objective does not collect it.
        Assert.True(Objective.gameObject.activeSelf);
        Move(Placed, new Vector3(-20, 1, 0));
        Walk(1);
        Assert.False(Objective.gameObject.activeSelf);
        Assert.True(scene.Room2.gameObject.activeSelf);
        Run(0.5f);
        Assert.True(blocking.enabled);
        Run(1);
        // 1.5 s after collection the panel has dropped 20 units from a local y of 2, and the door
        // no longer blocks.
        Assert.Equal(2 - 20, panel.localPosition.y);
        Assert.False(blocking.enabled);
        Move(Placed, Door.transform.position + Vector3.forward);
        Run(0.5f);
        // A bubble at the exit does not move the player into the next room.
        Assert.Same(scene.Room1, Get<RoomController>(Player, "_currentRoom"));
        // Dying before the exit.
        Move(Placed, Player.transform.position + Vector3.up);
        // Touching the bubble and waiting resets the room, and the walk repeats the approach to
        // the exit.
        Run(2.1f);
        Walk(1);
        Run(1.5f);
        Move(Placed, new Vector3(-20, 1, 0));
        // Room 2's spawner is not started yet.
        Assert.Empty(Spawned(scene.Room2));
        Walk(0.9f);
        Assert.True(blocking.enabled);
        Run(0.5f);
        Assert.Equal(2, panel.localPosition.y);
        // Walking through the exit closes the door behind the player, deactivates room 1, and
        // moves the current room and reset position to room 2.
        Assert.False(scene.Room1.gameObject.activeSelf);
        Assert.Same(scene.Room2, Get<RoomController>(Player, "_currentRoom"));
        Near(scene.Room2.transform.position, Get<Vector3>(Player, "_resetPosition"));
    }

    [Fact]
    public void CollectableTurnsAndBobs()
    {
        Run(1);
        Assert.Equal(10, Objective.rotation.eulerAngles.y, 2);
        // After 1 s the collectable has turned 10 degrees, and it bobs as sin(time) times 0.2.
        Assert.Equal(Mathf.Sin(Time.timeSinceLevelLoad) * 0.2f, Objective.localPosition.y, 4);
    }
}
