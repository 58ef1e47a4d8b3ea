/*
 * Tracks a mirror's place on the game grid and tells the rest of the game when it moves. A drop
 * saves the grid cell, position, rotation and mirror type through the static SaveData and, after a
 * delay, raises OnDropDownMirror so lasers retrace; a pick-up raises RemoveData for the cell saved
 * last. Saving and removal happen only while the parent item targets a GameGrid panel.
 */
using Scrpts.Game_Level;
using Scrpts.UI.Drag___Drop_System;
using System;
using System.Collections;
using UnityEngine;

namespace Scrpts.UI
{
    public class MirrorSystem : MonoBehaviour
    {
        public Action OnPickUp;
        public Action OnDropDown;
        public Action<Vector2> UpdatePosition;

        [SerializeField] private bool IsOnGrid;
        public MirrorType MirrorType;

        [SerializeField] private Vector2Int LastPosition;

        #region [Events]
        public static event Action<Vector2Int, Vector3, Vector3, MirrorType> SaveData;
        public static event Action<Vector2Int> RemoveData;
        public static event Action OnDropDownMirror;
        #endregion

        private void Awake()
        {
            OnDropDown += DropDownHandler;
            OnDropDown += SaveMirrorData;
            OnPickUp += RemoveMirrorData;
            UpdatePosition += OnUpdatePosition;
        }

        private void OnDestroy()
        {
            UpdatePosition -= OnUpdatePosition;
            OnPickUp -= RemoveMirrorData;
            OnDropDown -= SaveMirrorData;
            OnDropDown -= DropDownHandler;
        }


        private void Update()
        {
            // Same rule as for lasers: the parent item's current target must be a GameGrid panel.
            IsOnGrid = transform.parent.TryGetComponent(out ObjectUIExtension extension) && extension.ActuallyRowType == PanelUIExtension.Type.GameGrid;
        }

        private void DropDownHandler()
        {
            StartCoroutine(OnDropDownMirrorDelayed());
        }

        private IEnumerator OnDropDownMirrorDelayed()
        {
            // Waiting to the end of the frame and then for a fixed update lets a physics step see
            // the mirror's new place before lasers cast rays at it.
            yield return new WaitForEndOfFrame();
            yield return new WaitForFixedUpdate();
            OnDropDownMirror?.Invoke();
        }

        private void OnUpdatePosition(Vector2 position)
        {
            transform.position = position;
        }

        private void SaveMirrorData()
        {
            if (!IsOnGrid)
            {
                return;
            }

            var itemTransform = transform.parent;
            var cellTransform = itemTransform.parent;

            // x is the cell's index within its row and y is the row's index within the grid,
            // matching how the level data is indexed.
            var positionBase = new Vector2Int(cellTransform.GetSiblingIndex(), cellTransform.parent.GetSiblingIndex());
            var position = itemTransform.position;
            var rotation = itemTransform.rotation.eulerAngles;
            SaveData?.Invoke(positionBase, position, rotation, MirrorType);

            // Remembered so the next pick-up clears this cell.
            LastPosition = positionBase;
        }

        private void RemoveMirrorData()
        {
            if (!IsOnGrid)
            {
                return;
            }

            RemoveData?.Invoke(LastPosition);
        }
    }
}
