/*
 * Labels a level button and forwards its clicks to the LevelButtonSystem announced for its index.
 */
using Scrpts.Game_Level;
using TMPro;
using UnityEngine;

namespace Scrpts.UI
{
    public class LevelButtonRenderer : MonoBehaviour
    {
        [SerializeField] private LevelButtonSystem system;
        [SerializeField] private TMP_Text buttonLevelTitleText;

        [Header("Debug (Readonly)")]
        [SerializeField] private int indexID;

        private void Awake()
        {
            LevelButtonSystem.OnInitRenderer += RegisterSystem;
        }

        private void OnDestroy()
        {
            LevelButtonSystem.OnInitRenderer -= RegisterSystem;
        }

        /// <summary>
        /// Every renderer hears every announcement and keeps only the system whose index matches
        /// its own.
        /// </summary>
        private void RegisterSystem(int index, LevelButtonSystem newSystem)
        {
            if (indexID == index)
            {
                system = newSystem;
            }
        }

        public void Init(int index)
        {
            indexID = index;
            // Shown numbers are one-based: index 0 is labelled 1.
            buttonLevelTitleText.text = $"{index + 1}";
        }

        /// <summary>
        /// Needs a system, either assigned in the inspector or announced for this index.
        /// </summary>
        public void ShowIndex()
        {
            system.ShowIndex(indexID);
        }
    }
}
