/*
 * Reacts to the FishNet server's events from this scene object. When the server reports Started,
 * it instantiates the table prefab at this transform and spawns it over the network. Each
 * authenticated client connection is added to the scene this component lives in. Handlers are
 * attached in OnEnable and detached in OnDisable.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Scened;
using FishNet.Object;
using FishNet.Transporting;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Blackjack.Net.Table
{
    // Спавнит сетевой стол, когда сервер запущен.
    public sealed class TableSpawner : MonoBehaviour
    {
        [SerializeField] private NetworkObject _tablePrefab;
        private NetworkObject _spawned;

        private void OnEnable()
        {
            InstanceFinder.ServerManager.OnServerConnectionState += OnServerConnectionState;
            // Аутентифицированное соединение добавляется в сцену стола.
            InstanceFinder.ServerManager.OnAuthenticationResult += OnAuthenticationResult;
        }

        private void OnDisable()
        {
            // When InstanceFinder finds no ServerManager there is nothing to unsubscribe from, so
            // the method returns early.
            if (InstanceFinder.ServerManager == null) return;
            InstanceFinder.ServerManager.OnServerConnectionState -= OnServerConnectionState;
            InstanceFinder.ServerManager.OnAuthenticationResult -= OnAuthenticationResult;
        }

        private void OnAuthenticationResult(NetworkConnection connection, bool authenticated)
        {
            if (!authenticated) return;
            InstanceFinder.SceneManager.AddConnectionToScene(connection, gameObject.scene);
        }

        private void OnServerConnectionState(ServerConnectionStateArgs args)
        {
            if (args.ConnectionState == LocalConnectionState.Started)
            {
                SpawnTable();
                return;
            }

            // Forgetting the reference on Stopped lets the next Started spawn a fresh table, while
            // the check at the top of SpawnTable blocks a second spawn within the same run.
            if (args.ConnectionState == LocalConnectionState.Stopped) _spawned = null;
        }

        private void SpawnTable()
        {
            if (_spawned != null) return;

            if (_tablePrefab == null)
            {
                Debug.LogError("TableSpawner: не задан префаб стола, спавнить нечего.", this);
                return;
            }

            _spawned = Instantiate(_tablePrefab, transform.position, transform.rotation);
            InstanceFinder.ServerManager.Spawn(_spawned);
        }
    }
}
