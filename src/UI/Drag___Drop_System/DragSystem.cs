/*
 * Drag-and-drop for UI items between panels: a pointer press lifts the item onto the canvas, each
 * drag step picks the nearest empty panel within reach, and release parents the item to that panel
 * if the panel accepts the item's type, or else back where it came from. ObjectUIExtension adds
 * pick-up, drag and drop events, and SystemRendererHandler subscribes to them on the same object
 * to cache its position. PanelUIExtension supplies each drop zone's type and its accept rule. The
 * handlers accept a null event, so other code can run a full press, drag and release cycle to snap
 * an item into place.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Scrpts.UI.Drag___Drop_System
{
    [RequireComponent(typeof(Image))]
    public class ObjectUIExtension : ObjectUIExtensionBase
    {
        /// <summary>
        /// Each event is raised only after the matching base step has finished, so subscribers see
        /// the item already reparented or moved.
        /// </summary>
        public event Action OnPickUpObject;
        public event Action OnDragObject;
        public event Action OnDropDownObject;

        public override void Awake()
        {
            base.Awake();
        }

        public override void OnPointerDown(PointerEventData eventData = null)
        {
            base.OnPointerDown(eventData);
            OnPickUpObject?.Invoke();
        }

        public override void OnDrag(PointerEventData eventData = null)
        {
            base.OnDrag(eventData);
            OnDragObject?.Invoke();
        }

        public override void OnPointerUp(PointerEventData eventData = null)
        {
            base.OnPointerUp(eventData);
            OnDropDownObject?.Invoke();
        }
    }

    /// <summary>
    /// Base drag behaviour; Awake needs an Image on the same object and a scene object tagged
    /// Canvas.
    /// </summary>
    public abstract class ObjectUIExtensionBase : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        /// <summary>
        /// Category of panel the item belongs to; it decides which panels accept the item, and an
        /// accepted drop overwrites it with the target panel's type.
        /// </summary>
        public PanelUIExtension.Type type;

        /// <summary>
        /// Type of the panel targeted while dragging, or None when there is no target or the target
        /// would refuse the item; lasers and mirrors read it each frame to tell whether their item
        /// is on the game grid.
        /// </summary>
        public PanelUIExtension.Type ActuallyRowType;

        [SerializeField] private Transform TargetPanel;
        [SerializeField] private Transform canvas;

        /// <summary>
        /// Filled once in Awake, so panels created later are never drop targets.
        /// </summary>
        private PanelUIExtension[] panelsUI;

        private Transform lastParent;

        private RectTransform _rectTransform;
        private Transform _transform;
        private Image _image;

        public virtual void Awake()
        {
            _transform = transform;
            _rectTransform = _transform.GetComponent<RectTransform>();
            _image = _transform.GetComponent<Image>();

            panelsUI = FindObjectsOfType<PanelUIExtension>();
            canvas = GameObject.FindGameObjectWithTag("Canvas").transform;
        }

        public virtual void Start()
        {
            ActuallyRowType = PanelUIExtension.Type.None;
        }

        public virtual void OnPointerDown(PointerEventData eventData = null)
        {
            // Turning off raycasting on the carried image keeps it from catching pointer events
            // meant for what lies beneath; release turns it back on.
            _image.raycastTarget = false;
            // Remembered so that a release with no accepted target returns the item here.
            lastParent = _transform.parent;

            // Parenting to the canvas lets the item move freely above all panels.
            _transform.SetParent(canvas);

            Debug.Log("OnPointerDown");
        }

        public virtual void OnDrag(PointerEventData eventData = null)
        {
            Vector2 mousePosition = Input.mousePosition;

            // With a null event, as when GameLevel replays the cycle, the item is not moved to the
            // mouse and the target is found from where it already is.
            if (eventData != null)
            {
                _transform.position = mousePosition;
            }

            var pos = _rectTransform.position;
            var width = _rectTransform.rect.size.x;

            // Reach is the diagonal of a square whose side is the item's width: a width of 100
            // gives √20000 ≈ 141.4, so only panels whose centres are closer than that qualify.
            var radius = Mathf.Sqrt(Mathf.Pow(width, 2) + Mathf.Pow(width, 2));

            var validPanels = new System.Collections.Generic.List<PanelUIExtension>();

            for (int i = 0; i < panelsUI.Length; i++)
            {
                // Only empty panels are candidates, so a drop never lands on an occupied cell.
                if (Vector2.Distance(pos, panelsUI[i].transform.position) < radius && panelsUI[i].transform.childCount == 0)
                {
                    validPanels.Add(panelsUI[i]);
                }
            }

            if (validPanels.Count > 0)
            {
                var nearestPanel = validPanels[0];

                foreach (var panel in validPanels)
                {
                    // The nearest candidate wins.
                    if (Vector2.Distance(pos, panel.transform.position) < Vector2.Distance(pos, nearestPanel.transform.position))
                    {
                        nearestPanel = panel;
                    }
                }

                TargetPanel = nearestPanel.transform;
                // The nearest panel stays the target even if it refuses the item's type; only
                // ActuallyRowType falls back to None, and the release checks acceptance again.
                ActuallyRowType = nearestPanel.CanDropObject(type) ? nearestPanel.GetType() : PanelUIExtension.Type.None;
            }
            else
            {
                TargetPanel = null;
                ActuallyRowType = PanelUIExtension.Type.None;
            }

            Debug.Log("OnDrag");
        }

        public virtual void OnPointerUp(PointerEventData eventData = null)
        {
            // With no target the item goes back to the parent it had when picked up.
            var newParent = TargetPanel == null ? lastParent : TargetPanel;

            if (TargetPanel != null)
            {
                var panelUIExtension = TargetPanel.GetComponent<PanelUIExtension>();
                if (!panelUIExtension.CanDropObject(type))
                {
                    newParent = lastParent;
                }
                else
                {
                    // An accepted drop gives the object the type of the panel it lands on.
                    type = panelUIExtension.GetType();
                }
            }

            _transform.SetParent(newParent);
            // Moving to the new parent's position centres the item in the panel, or puts it back
            // where it was picked up.
            _transform.position = newParent.position;

            _image.raycastTarget = true;

            Debug.Log("OnPointerUp");
        }
    }

    /// <summary>
    /// Drop zone whose type is set in the inspector.
    /// </summary>
    public class PanelUIExtension : MonoBehaviour
    {
        public enum Type { GameGrid, Shop, Backpack, None }

        [SerializeField] private Type type;

        public Type GetType()
        {
            return type;
        }

        /// <summary>
        /// An item of type GameGrid, Shop or Backpack may drop on any panel except a Shop panel,
        /// and an item of type None is accepted nowhere; for example, a Backpack item released over
        /// a Shop panel is refused and returns to its last parent.
        /// </summary>
        public bool CanDropObject(Type objectType)
        {
            switch (objectType)
            {
                case Type.GameGrid: return type != Type.Shop;
                case Type.Shop: return type != Type.Shop;
                case Type.Backpack: return type != Type.Shop;
                default: return false;
            }
        }
    }

    /// <summary>
    /// Keeps a cached position in step with pick-up, drag and drop and lets subclasses forward it;
    /// Awake subscribes to an ObjectUIExtension that must sit on the same object.
    /// </summary>
    public abstract class SystemRendererHandler : MonoBehaviour
    {
        private ObjectUIExtension ObjectUIExtension;
        private Vector2 lastCachedPosition;

        public virtual void Awake()
        {
            TryGetComponent(out ObjectUIExtension);

            ObjectUIExtension.OnPickUpObject += OnPickUp;
            ObjectUIExtension.OnDragObject += OnDrag;
            ObjectUIExtension.OnDropDownObject += OnDropDown;
        }

        public virtual void OnDestroy()
        {
            ObjectUIExtension.OnPickUpObject -= OnPickUp;
            ObjectUIExtension.OnDragObject -= OnDrag;
            ObjectUIExtension.OnDropDownObject -= OnDropDown;
        }

        private void Start()
        {
            lastCachedPosition = transform.position;
        }

        public virtual void OnPickUp()
        {
            UpdatePosition();
        }

        public virtual void OnDrag()
        {
            UpdatePosition();
        }

        public virtual void OnDropDown()
        {
            UpdatePosition();
        }

        protected virtual void UpdatePosition()
        {
            lastCachedPosition = transform.position;
        }

        /// <summary>
        /// Treats the cached position as screen coordinates and maps it to world space through the
        /// main camera.
        /// </summary>
        protected Vector2 GetActuallyPosition()
        {
            return Camera.main.ScreenToWorldPoint(lastCachedPosition);
        }
    }
}
