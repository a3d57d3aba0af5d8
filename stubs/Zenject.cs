// Stand-in for Zenject: single instances bound by type fill [Inject] fields.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject;

public class InjectAttribute : Attribute { }

public abstract class MonoInstaller : MonoBehaviour
{
    public DiContainer Container { get; internal set; }
    public abstract void InstallBindings();
}

public class DiContainer
{
    readonly Dictionary<Type, object> instances = new();

    public DiContainer() => instances[typeof(DiContainer)] = this;

    public void BindInstance<TContract>(TContract instance) => instances[typeof(TContract)] = instance;

    // Fills [Inject] fields, private ones and those of base classes too.
    public void Inject(object injectable)
    {
        for (var type = injectable.GetType(); type != null; type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (field.IsDefined(typeof(InjectAttribute))) field.SetValue(injectable, instances[field.FieldType]);
    }

    // The copy is injected while inactive, so its Awake sees its injected fields.
    public GameObject InstantiatePrefab(Object prefab, Vector3 position, Quaternion rotation, Transform parentTransform)
    {
        var source = prefab as GameObject ?? ((Component)prefab).gameObject;
        bool wasActive = source.activeSelf;
        source.SetActive(false);
        var copy = Object.Instantiate(source, position, rotation, parentTransform);
        source.SetActive(wasActive);
        foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true)) Inject(behaviour);
        copy.SetActive(wasActive);
        return copy;
    }
}

// In its Awake, makes the container, runs the installers and injects every behaviour of the scene before theirs.
public class SceneContext : MonoBehaviour
{
    public List<MonoInstaller> Installers = new();

    void Awake()
    {
        var container = new DiContainer();
        foreach (var installer in Installers)
        {
            installer.Container = container;
            installer.InstallBindings();
        }
        foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>(true)) container.Inject(behaviour);
    }
}
