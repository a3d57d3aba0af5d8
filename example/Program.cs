// The start: does the Unity engine's part. It builds in code what the game's scene would hold, with placeholder
// objects and no art, and runs its frames with the input a user would give. The tests build the same scene.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

public class ExampleScene
{
    public const float DeltaTime = 0.02f;
    public GameSettings Settings = new GameSettings();
    public Player Player;
    public Image ScreenFader;
    public WeaponProjectile ProjectilePrefab;
    public RoomController Room1, Room2;

    static void Main()
    {
        var scene = Build();
        // Walks to room 1's objective, waits for its door to open, walks out through the exit into room 2, shoots
        // once, then stands still until a bubble reaches the player.
        Input.axes["Vertical"] = 1;
        Run(1);
        Input.axes["Vertical"] = 0;
        Run(1.5f);
        Input.axes["Vertical"] = 1;
        Run(1.5f);
        Input.axes["Vertical"] = 0;
        Input.buttonsPressed.Add(0);
        Run(11);
    }

    public static void Run(float seconds)
    {
        for (float t = DeltaTime / 2; t < seconds; t += DeltaTime) EngineLoop.Frame(DeltaTime);
    }

    public static ExampleScene Build()
    {
        EngineLoop.NewScene();
        var scene = new ExampleScene();
        // The scene is built inactive, as its file would be loaded, and wakes when it is complete.
        var root = new GameObject("Scene");
        root.SetActive(false);
        var context = Make("SceneContext", root.transform).AddComponent<SceneContext>();
        var installer = context.gameObject.AddComponent<CustomInstaller>();
        context.Installers.Add(installer);

        // Prefabs are kept out of play under an inactive object.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        scene.ProjectilePrefab = Make("WeaponProjectile", prefabs.transform).AddComponent<WeaponProjectile>();
        var projectileCollider = scene.ProjectilePrefab.gameObject.AddComponent<Collider>();
        projectileCollider.isTrigger = true;
        projectileCollider.radius = 0.25f;
        var bubble = Bubble("Bubble", prefabs.transform, 1, Bubble("Small Bubble", prefabs.transform, 0.5f, null));

        var player = Make("Player", root.transform);
        scene.Player = player.AddComponent<Player>();
        var controller = player.AddComponent<CharacterController>();
        controller.radius = 1;
        var camera = Make("Camera", player.transform, new Vector3(0, 1, 0));
        var weaponPivot = Make("Weapon Pivot", camera.transform, new Vector3(0, 0, 0.5f));
        Set(scene.Player, "_characterController", controller);
        Set(scene.Player, "_cameraTransform", camera.transform);
        Set(scene.Player, "_weaponPivot", weaponPivot.transform);
        Set(scene.Player, "_projectileTransform", Make("Projectile Model", weaponPivot.transform).transform);

        scene.ScreenFader = Make("Screen Fader", root.transform).AddComponent<Image>();
        scene.ScreenFader.color = Color.clear;
        Set(installer, "_screenFader", scene.ScreenFader);
        Set(installer, "_gameSettings", scene.Settings);
        Set(installer, "_player", scene.Player);
        Set(installer, "_weaponProjectile", scene.ProjectilePrefab);

        scene.Room2 = Room("Room 2", root.transform, 20, null, bubble, new Vector3(8, 0, 6), new Vector3(0, 1, 8));
        scene.Room1 = Room("Room 1", root.transform, 0, scene.Room2, bubble, new Vector3(0, 0, 6), new Vector3(-8, 1, -8));
        root.SetActive(true);
        return scene;
    }

    static BubbleController Bubble(string name, Transform parent, float size, BubbleController childBubblePrefab)
    {
        var gameObject = Make(name, parent);
        var bubble = gameObject.AddComponent<BubbleController>();
        var collider = gameObject.AddComponent<Collider>();
        collider.radius = size / 2;
        var renderer = Make("Renderer", gameObject.transform);
        renderer.AddComponent<Renderer>().material.color = new Color(0.5f, 0.8f, 1);
        Set(bubble, "_rigidbody", gameObject.AddComponent<Rigidbody>());
        Set(bubble, "_childBubblePrefab", childBubblePrefab);
        Set(bubble, "_bubbleRenderer", renderer.transform);
        Set(bubble, "_collider", collider);
        Set(bubble, "particles", gameObject.AddComponent<ParticleSystem>());
        return bubble;
    }

    // A room along z: its checkpoint at its start, a spawner just behind it, an objective, a placed bubble and an exit door.
    static RoomController Room(string name, Transform parent, float z, RoomController nextRoom, BubbleController bubble,
        Vector3 objectivePosition, Vector3 bubblePosition)
    {
        var room = Make(name, parent, new Vector3(0, 0, z));
        var controller = room.AddComponent<RoomController>();
        var objective = Make("Objective", room.transform, objectivePosition).AddComponent<Collider>();
        objective.isTrigger = true;
        objective.radius = 1;
        objective.gameObject.AddComponent<CollectableAnimation>();
        var spawner = Make("Bubble Spawner", room.transform, new Vector3(0, 1, -3)).AddComponent<BubbleSpawner>();
        Set(spawner, "_bubblePrefab", bubble);
        Object.Instantiate(bubble, room.transform).transform.localPosition = bubblePosition;

        var door = Make("Door", room.transform, new Vector3(0, 0, 12)).AddComponent<Door>();
        var panel = Make("Panel", door.transform, new Vector3(0, 2, 0)).AddComponent<Collider>();
        var exitTrigger = Make("Exit Trigger", door.transform, new Vector3(0, 0, 1)).AddComponent<Collider>();
        exitTrigger.isTrigger = true;
        exitTrigger.radius = 1;
        Set(door, "_doorTransform", panel.transform);
        Set(door, "_playerBlockingCollider", panel);
        Set(door, "_exitTrigger", exitTrigger);

        // The first room is the one that leads on to the next.
        Set(controller, "_isFirstRoom", nextRoom != null);
        Set(controller, "_objectiveGameObject", objective);
        Set(controller, "_bubbleSpawners", new[] { spawner });
        Set(controller, "_exitDoor", door);
        Set(controller, "_nextRoom", nextRoom);
        Set(controller, "_roomCheckpointPosition", Make("Checkpoint", room.transform).transform);
        return controller;
    }

    static GameObject Make(string name, Transform parent, Vector3 localPosition = default)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = localPosition;
        return gameObject;
    }

    // Sets a serialized field as the scene file would.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
