/*
 * Turns its GameObject off in Awake unless the object's scene is the active scene, so objects
 * meant for a scene opened on its own stay hidden once that scene is loaded additively into
 * another.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Platform.View
{
    /// <summary>
    /// Оставляет объект включённым, только если его сцена активна: когда сцену
    /// подгружают к другой, объект выключается.
    /// </summary>
    public sealed class PreviewOnly : MonoBehaviour
    {
        private void Awake()
        {
            if (gameObject.scene != SceneManager.GetActiveScene())
            {
                gameObject.SetActive(false);
            }
        }
    }
}
