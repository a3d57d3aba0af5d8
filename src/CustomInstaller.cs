/*
 * Binds the scene's settings asset, player, projectile prefab and fader image into the Zenject
 * container. This fills the [Inject] fields of Player, BubbleController and RoomController. The
 * projectile is bound as an instance, and Player clones it for each shot.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CustomInstaller : MonoInstaller
{
    [SerializeField] Image _screenFader;
    [SerializeField] GameSettings _gameSettings;
    [SerializeField] Player _player;
    [SerializeField] WeaponProjectile _weaponProjectile;
    public override void InstallBindings()
    {
        Container.BindInstance(_gameSettings);
        Container.BindInstance(_player);
        Container.BindInstance(_weaponProjectile);
        Container.BindInstance(_screenFader);
    }
}
