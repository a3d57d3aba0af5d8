// Builds in code what the game's scene would hold (placeholders, no art) and runs its frames with a
// user's input. The tests build the same scene.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ExampleScene
{
    /// <summary>
    /// Fixed step of every frame that Run drives, so Time.deltaTime is always 0.02 and 50 frames
    /// make one second.
    /// </summary>
    public const float DeltaTime = 0.02f;
    public GameSettings Settings = new();
    public Player Player;
    public Image ScreenFader;
    public WeaponProjectile ProjectilePrefab;
    public RoomController Room1, Room2;

    static void Main()
    {
        Build();
        // Walks to room 1's objective, waits for its door to open, walks into room 2, shoots once, then stands
        // still until a bubble reaches the player.
        Walk(1);
        Run(1.5f);
        Walk(1.5f);
        // A press lasts one frame: the next Frame call reports mouse button 0 as down and clears
        // it at its end.
        Input.buttonsPressed.Add(0);
        Run(11);
    }

    public static void Run(float seconds)
    {
        // Starting at half a step makes the count round to the nearest whole frame despite float
        // error: Run(1) steps at t = 0.01, 0.03, …, 0.99, which is 50 frames, and Run(0.01) runs
        // none.
        for (float t = DeltaTime / 2; t < seconds; t += DeltaTime) EngineLoop.Frame(DeltaTime);
    }

    public static void Walk(float seconds)
    {
        Input.axes["Vertical"] = 1;
        Run(seconds);
        Input.axes.Clear();
    }

    public static ExampleScene Build()
    {
        // Empties the object list, resets time and axes and seeds Random with 0, so every Build
        // gives the same run.
        EngineLoop.NewScene();
        var scene = new ExampleScene();
        // Built inactive, as a scene file loads, and woken when complete.
        var root = Make("Scene", null);
        root.SetActive(false);
        // The context is the root's first child, so waking the root sends its Awake before any
        // other: it installs the bindings and injects every behaviour, the inactive prefabs
        // included, before the rest wake.
        var context = Make("SceneContext", root).AddComponent<SceneContext>();
        var installer = context.gameObject.AddComponent<CustomInstaller>();
        context.Installers.Add(installer);

        var prefabs = Make("Prefabs", null);
        // The Prefabs object stays inactive and outside the root, so its behaviours never wake or
        // update and serve only as templates to copy.
        prefabs.SetActive(false);
        scene.ProjectilePrefab = Make("WeaponProjectile", prefabs).AddComponent<WeaponProjectile>();
        Collider(scene.ProjectilePrefab.gameObject, 0.25f, true);
        // The collider radius is half the size: 0.5 for the bubble and 0.25 for the small one,
        // which has no smaller bubble of its own.
        var bubble = Bubble("Bubble", prefabs, 1, Bubble("Small Bubble", prefabs, 0.5f, null));

        var player = Make("Player", root);
        scene.Player = player.AddComponent<Player>();
        var camera = Make("Camera", player, new Vector3(0, 1, 0));
        var weaponPivot = Make("Weapon Pivot", camera);
        // The CharacterController is passed to Collider so that it gets radius 1 itself, instead
        // of a second, plain collider being added.
        Set(scene.Player, "_characterController", Collider(player, 1, false, player.AddComponent<CharacterController>()),
            "_cameraTransform", camera.transform, "_weaponPivot", weaponPivot.transform, "_projectileTransform", Make("Projectile Model", weaponPivot).transform);

        scene.ScreenFader = Make("Screen Fader", root).AddComponent<Image>();
        Set(installer, "_screenFader", scene.ScreenFader, "_gameSettings", scene.Settings, "_player", scene.Player,
            "_weaponProjectile", scene.ProjectilePrefab);

        // Room 2 is built first so that Room 1 can be given it as its next room.
        scene.Room2 = Room("Room 2", root, 20, null, bubble, new Vector3(8, 0, 6), new Vector3(0, 1, 8));
        scene.Room1 = Room("Room 1", root, 0, scene.Room2, bubble, new Vector3(0, 0, 6), new Vector3(-8, 1, -8));
        root.SetActive(true);
        return scene;
    }

    static BubbleController Bubble(string name, GameObject parent, float size, BubbleController childBubblePrefab)
    {
        var gameObject = Make(name, parent);
        var bubble = gameObject.AddComponent<BubbleController>();
        var renderer = Make("Renderer", gameObject);
        renderer.AddComponent<Renderer>().material.color = new Color(0.5f, 0.8f, 1);
        Set(bubble, "_rigidbody", gameObject.AddComponent<Rigidbody>(), "_childBubblePrefab", childBubblePrefab,
            "_bubbleRenderer", renderer.transform, "_collider", Collider(gameObject, size / 2), "particles", gameObject.AddComponent<ParticleSystem>());
        return bubble;
    }

    // A room along z: checkpoint at its start, spawner behind it, objective, placed bubble and exit door.
    static RoomController Room(string name, GameObject parent, float z, RoomController nextRoom, BubbleController bubble,
        Vector3 objectivePosition, Vector3 bubblePosition)
    {
        var room = Make(name, parent, new Vector3(0, 0, z));
        var objective = Collider(Make("Objective", room, objectivePosition), 1, true);
        objective.gameObject.AddComponent<CollectableAnimation>();
        var spawner = Make("Bubble Spawner", room, new Vector3(0, 1, -3)).AddComponent<BubbleSpawner>();
        Set(spawner, "_bubblePrefab", bubble);
        // The copy hangs under the room, so it wakes with the root, unlike the prefab it comes
        // from.
        Object.Instantiate(bubble, room.transform).transform.localPosition = bubblePosition;

        // The door is 12 along its room, so Room 1's door is at z 12 and its exit trigger at z 13,
        // short of Room 2's start at z 20.
        var door = Make("Door", room, new Vector3(0, 0, 12));
        var panel = Make("Panel", door, new Vector3(0, 2, 0));
        Set(door.AddComponent<Door>(), "_doorTransform", panel.transform, "_playerBlockingCollider", Collider(panel, 1),
            "_exitTrigger", Collider(Make("Exit Trigger", door, new Vector3(0, 0, 1)), 1, true));

        var controller = room.AddComponent<RoomController>();
        // The first room leads on to the next.
        Set(controller, "_isFirstRoom", nextRoom != null, "_objectiveGameObject", objective, "_bubbleSpawners", new[] { spawner },
            "_exitDoor", door.GetComponent<Door>(), "_nextRoom", nextRoom, "_roomCheckpointPosition", Make("Checkpoint", room).transform);
        return controller;
    }

    static GameObject Make(string name, GameObject parent, Vector3 localPosition = default)
    {
        var gameObject = new GameObject(name);
        // Parenting comes before the local position because the parent setter keeps the world
        // pose; in the other order the given position would end up as a world position.
        gameObject.transform.parent = parent?.transform;
        gameObject.transform.localPosition = localPosition;
        return gameObject;
    }

    static Collider Collider(GameObject gameObject, float radius, bool isTrigger = false, Collider collider = null)
    {
        // A plain Collider is added only when none is given.
        collider ??= gameObject.AddComponent<Collider>();
        (collider.radius, collider.isTrigger) = (radius, isTrigger);
        return collider;
    }

    // Sets serialized fields, by name, as the scene file would.
    static void Set(object target, params object[] fields)
    {
        // Arguments alternate name and value: Set(x, "a", 1, "b", 2) sets field a to 1 and b to 2;
        // a name that matches no field makes GetField return null and the call throw.
        for (int i = 0; i < fields.Length; i += 2)
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, fields[i + 1]);
    }
}
