// Stand-in for Zenject: a small replacement holding only what the game's scripts and the start call. Bindings are
// single instances by type; injection fills [Inject] fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject;

[AttributeUsage(AttributeTargets.Field)]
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

    /// <summary>Fills the [Inject] fields of the object, private ones and those of its base classes too.</summary>
    public void Inject(object injectable)
    {
        for (var type = injectable.GetType(); type != null; type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsDefined(typeof(InjectAttribute))) field.SetValue(injectable, instances[field.FieldType]);
            }
        }
    }

    /// <summary>The copy is made inactive and injected before it is activated, so its Awake sees its injected
    /// fields.</summary>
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

/// <summary>The component that a scene holds: in its Awake it makes the container, runs its installers and
/// injects every MonoBehaviour of the scene, before their own Awake.</summary>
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
        foreach (var behaviour in GameObject.all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray()) container.Inject(behaviour);
    }
}
