/*
 * Once Start runs, the component checks that the configured scene can be loaded and then loads it
 * additively on top of the current one. When loading completes, it makes that scene active and
 * rebuilds the light probe tetrahedralization for the combined scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Platform.View
{
    /// <summary>Догружает сцену клуба поверх текущей и делает её активной.</summary>
    public sealed class ClubSceneLoader : MonoBehaviour
    {
        [Tooltip("Имя сцены окружения; сцена должна стоять в списке сборки.")]
        [SerializeField]
        private string _sceneName = "Club";

        private void Start()
        {
            LoadClub();
        }

        private void LoadClub()
        {
            if (!Application.CanStreamedLevelBeLoaded(_sceneName))
            {
                Debug.LogError("ClubSceneLoader: сцены «" + _sceneName + "» нет в списке сборки, клуб не загружен.", this);
                return;
            }

            SceneManager.LoadSceneAsync(_sceneName, LoadSceneMode.Additive).completed += OnClubLoaded;
        }

        private void OnClubLoaded(AsyncOperation loading)
        {
            // Making the club the active scene means newly instantiated objects and scene lighting
            // settings belong to it rather than to the original scene.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(_sceneName));
            LightProbes.TetrahedralizeAsync();
        }
    }
}
