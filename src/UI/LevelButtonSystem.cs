/*
 * Announces itself to level button renderers by index and switches the shown level when asked.
 */
using Scrpts.Game_Level;
using System.Collections;
using UnityEngine;

namespace Scrpts.UI
{
    public class LevelButtonSystem : MonoBehaviour
    {
        public static InitRenderer OnInitRenderer;

        public void Init(int index)
        {
            StartCoroutine(InitSystem(index));
        }

        private IEnumerator InitSystem(int index)
        {
            // Waiting to the end of the frame gives renderers time to subscribe and take their
            // index before the announcement.
            yield return new WaitForEndOfFrame();

            OnInitRenderer?.Invoke(index, this);
        }

        public void ShowIndex(int index)
        {
            Debug.Log($"System said: indexID: {index}, index: {index + 1}");
            // Clears the game grid and rebuilds it from the chosen level's data.
            GameLevel.UpdateLevel(index);
        }

        public delegate void InitRenderer(int index, LevelButtonSystem system);
    }
}
