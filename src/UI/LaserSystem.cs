/*
 * Traces a laser beam for an item on the game grid and records where that item stands. While on
 * the grid, the beam starts at StartPosition, heads along the z rotation angle, and is drawn
 * through a LineRenderer by casting 2D rays that end at blocking objects or bend at mirrors, each
 * bend starting a new ray with the distance left. Pick-up clears the beam and raises RemoveData
 * for the last saved cell; drop retraces it and raises SaveData with the grid cell, world
 * position, rotation and colour. The beam is also retraced whenever any mirror raises
 * OnDropDownMirror.
 */
using Scrpts.Game_Level;
using Scrpts.UI.Drag___Drop_System;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Scrpts.UI
{
    public class LaserSystem : MonoBehaviour
    {
        /// <summary>
        /// Entry points invoked by whatever drives this laser; Awake wires them to the handlers
        /// below.
        /// </summary>
        public Action OnPickUp;
        public Action OnDropDown;
        public Action<Vector2> UpdatePosition;
        public Action UpdateLaser;

        #region [Events]
        /// <summary>
        /// Static, so listeners get the cell and placement of whichever laser was dropped.
        /// </summary>
        public static event Action<Vector2Int, Vector3, Vector3, Color> SaveData;
        #endregion

        [SerializeField] private Vector3 StartPosition;
        [SerializeField] private float DegresDirection;
        /// <summary>
        /// Beam points in drawing order, kept the same length as the line renderer's position
        /// count.
        /// </summary>
        [SerializeField] private List<Vector2> savedPoints;
        [SerializeField] private List<Vector2> savedSegmentPoints;

        private LineRenderer lineRenderer;
        /// <summary>
        /// Mirrors hit during the current trace, in order; the next ray skips the last one, so a
        /// reflected leg starting at it does not hit it again.
        /// </summary>
        [SerializeField] List<MirrorSystem> mirrors = new List<MirrorSystem>();
        /// <summary>
        /// Total length budget for the beam, shared across every reflected leg.
        /// </summary>
        [SerializeField] private float laserDistance;

        [SerializeField] private bool IsOnGrid;
        /// <summary>
        /// Cell reported by the last save; pick-up clears this cell, not the current one.
        /// </summary>
        [SerializeField] private Vector2Int LastPosition;

        public static event Action<Vector2Int> RemoveData;

        private void Awake()
        {
            InitializeProperties();

            // UpdateLaser is wired before it is added to other delegates, because adding a
            // delegate copies its invocation list as it is at that moment.
            UpdateLaser += UpdateLaserProcess;
            UpdatePosition += OnUpdatePosition;

            MirrorSystem.OnDropDownMirror += UpdateLaser;

            OnPickUp += ClearLaser;
            // Handlers run in the order added: on pick-up the beam is cleared and then the data
            // removed; on drop the beam is retraced and then the data saved.
            OnDropDown += UpdateLaser;

            OnPickUp += RemoveLaserData;
            OnDropDown += SaveLaserData;
        }

        private void OnDestroy()
        {
            OnPickUp -= RemoveLaserData;
            OnDropDown -= SaveLaserData;

            // UpdateLaser is removed from these delegates while it still holds UpdateLaserProcess,
            // so the removal matches what was added; leaving the static subscription would keep
            // calling a destroyed laser.
            OnDropDown -= UpdateLaser;
            OnPickUp -= ClearLaser;

            MirrorSystem.OnDropDownMirror -= UpdateLaser;

            UpdatePosition -= OnUpdatePosition;
            UpdateLaser -= UpdateLaserProcess;
        }

        void Start()
        {
            IsOnGrid = false;
        }

        private void Update()
        {
            // On the grid only when the parent item's current target is a GameGrid panel; because
            // the flag is refreshed in Update, at pick-up it still reflects where the item was.
            IsOnGrid = transform.parent.TryGetComponent(out ObjectUIExtension extension) && extension.ActuallyRowType == PanelUIExtension.Type.GameGrid;
        }

        private void InitializeProperties()
        {
            lineRenderer = GetComponent<LineRenderer>();
            // The laser takes its parent's rotation, and the z Euler angle in degrees becomes the
            // beam direction.
            transform.rotation = transform.parent.rotation;
            DegresDirection = transform.rotation.eulerAngles.z;
            StartPosition = transform.position;
        }

        private void OnUpdatePosition(Vector2 position)
        {
            transform.position = position;
            StartPosition = position;
            transform.rotation = transform.parent.rotation;
            DegresDirection = transform.rotation.eulerAngles.z;
        }

        private void UpdateLaserProcess()
        {
            ClearLaser();

            // Off the grid the beam stays cleared.
            if (!IsOnGrid)
            {
                return;
            }

            AddLaserPoint(StartPosition);

            // Angle 0 points right and 90 points up: cos 90° = 0 and sin 90° = 1 give (0, 1).
            var dx = Mathf.Cos(Mathf.Deg2Rad * DegresDirection);
            var dy = Mathf.Sin(Mathf.Deg2Rad * DegresDirection);

            var direction = new Vector2(dx, dy);
            OnUpdateLaser(StartPosition, direction, laserDistance);
        }

        private void OnUpdateLaser(Vector3 _startPos, Vector2 direction, float _laserDistance)
        {
            var ray = new Ray(_startPos, direction);
            // Without a hit the leg is drawn as far as the distance left.
            Vector2 endPoint = ray.GetPoint(_laserDistance);

            // At most 100 hits are kept per ray; any further hits are dropped.
            var hits = new RaycastHit2D[100];
            var size = Physics2D.RaycastNonAlloc(ray.origin, ray.direction, hits, _laserDistance);

            MirrorSystem mirror = null;
            bool detect = false;
            RaycastHit2D hit = new RaycastHit2D();

            #region [hit other objects]
            // The first qualifying blocker or mirror in the hit list ends this leg.
            for (int i = 0; i < size; i++)
            {
                if (hits[i].collider.TryGetComponent(out NonReflectiveObject NRO))
                {
                    // This laser's own blocker stops the beam only once the line has at least two
                    // points, so the first leg, which starts with one point, passes through it;
                    // any other blocker stops every leg.
                    if ((NRO.transform.parent == transform && lineRenderer.positionCount > 1) || (NRO.transform.parent != transform && lineRenderer.positionCount >= 1))
                    {
                        hit = hits[i];
                        endPoint = hit.point;
                        break;
                    }
                }

                // mirror is reused as the out argument for each hit, so it holds the hit mirror
                // only when detect is set.
                if (hits[i].collider.TryGetComponent(out mirror))
                {
                    // The mirror hit last is skipped, so a reflected ray starting at its centre
                    // does not stop at once.
                    if ((mirrors.Count > 0 && mirrors[mirrors.Count - 1] != mirror) || mirrors.Count <= 0)
                    {
                        hit = hits[i];

                        // The leg ends at the mirror's centre rather than at the hit point, and
                        // the next leg starts there.
                        endPoint = mirror.transform.position;
                        detect = true;
                        break;
                    }
                }
            }
            #endregion

            #region [Hit Segment]
            List<LaserSegment> collidedSegments = new List<LaserSegment>();

            for (int i = 0; i < size; i++)
            {
                if (hits[i].collider.TryGetComponent(out LaserSegment segment))
                {
                    if (segment.transform.parent.gameObject != this.gameObject)
                    {
                        collidedSegments.Add(segment);
                    }
                }
            }

            Color NewColor = lineRenderer.material.color;
            foreach (var segment in collidedSegments)
            {
                NewColor = Color.Lerp(NewColor, segment.segmentColor, 0.5f);
                NewColor.a = 1;
            }
            #endregion

            #region [Update]
            AddLaserPoint(endPoint);

            // On a bounce the mirror is recorded and the budget shrinks by the length of this leg:
            // a budget of 20 with a 7-unit leg leaves 13 for the next.
            if (detect)
            {
                OnHitMirror(mirror);

                Vector2 lastPoint = savedPoints[savedPoints.Count - 1];
                Vector2 secondLastPoint = savedPoints[savedPoints.Count - 2];

                var remainingLaserDistance = _laserDistance - Vector2.Distance(secondLastPoint, lastPoint);
                // StartCoroutine runs the coroutine up to its first yield at once, so the
                // reflected legs are traced before this call returns.
                StartCoroutine(UpdateLaserReflection(remainingLaserDistance, hit));
            }
            #endregion
        }

        IEnumerator UpdateLaserReflection(float remainingLaserDistance, RaycastHit2D hit)
        {
            Vector2 lastPoint = savedPoints[savedPoints.Count - 1];
            Vector2 secondLastPoint = savedPoints[savedPoints.Count - 2];

            // Adjust the direction the laser goes after hitting the mirror
            var reflectDirection = Vector2.Reflect(lastPoint - secondLastPoint, hit.normal);
            OnUpdateLaser(lastPoint, reflectDirection, remainingLaserDistance);

            yield return null;
        }

        #region [Laser Points]
        /// <summary>
        /// The new point goes at index savedPoints.Count, which equals the previous position count,
        /// keeping both lists aligned.
        /// </summary>
        private void AddLaserPoint(Vector2 position)
        {
            lineRenderer.positionCount += 1;
            lineRenderer.SetPosition(savedPoints.Count, position);
            savedPoints.Add(position);
        }

        private void RemovePoint(int index)
        {
            List<Vector2> tempSavedPoints = new List<Vector2>();
            for (int i = 0; i < savedPoints.Count; i++)
            {
                if (i != index)
                {
                    var position = lineRenderer.GetPosition(i);
                    tempSavedPoints.Add(position);
                }
            }

            RemoveAllPoints();

            for (int i = 0; i < tempSavedPoints.Count; i++)
            {
                AddLaserPoint(tempSavedPoints[i]);
            }
        }

        private void RemovePoint(Vector2 point)
        {
            RemovePoint(savedPoints.FindIndex(value => value == point));
        }

        private void RemoveAllPoints()
        {
            savedPoints.Clear();
            lineRenderer.positionCount = 0;
        }

        private void RemoveAllMirrors()
        {
            mirrors.Clear();
        }

        private void OnHitMirror(MirrorSystem mirror)
        {
            mirrors.Add(mirror);
        }

        /// <summary>
        /// Resets the points and the mirror history so the next trace starts from nothing.
        /// </summary>
        private void ClearLaser()
        {
            RemoveAllPoints();
            RemoveAllMirrors();
        }
        #endregion

        #region Laser Segment
        private void AddLaserSegment(Vector2 position, Color color)
        {
            savedSegmentPoints.Add(position);

            if (savedSegmentPoints.Count > 1)
            {
                Vector2 a = savedSegmentPoints[savedSegmentPoints.Count - 2];
                Vector2 b = savedSegmentPoints[savedSegmentPoints.Count - 1];

                var segment = CutSegment(a, b);

                segment.transform.SetParent(transform);
                segment.transform.SetSiblingIndex(0);

                segment.ApplyColor(color, lineRenderer.material);
            }
        }

        private void RemoveAllSegments()
        {
            savedSegmentPoints.Clear();

            for (int i = transform.childCount - 1; i >= 0; --i)
            {
                Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Bakes the current line into a mesh on a new object and gives that object a polygon
        /// collider built from the last four baked vertices, with the final two taken in reverse
        /// order, then adds a LaserSegment; each new object is placed 0.01 further along z for
        /// every child this laser already has.
        /// </summary>
        public LaserSegment CutSegment(Vector2 startPos, Vector2 endPos)
        {
            var gameObject = new GameObject("LineRenderer");
            var mesh = new Mesh();

            var position = gameObject.transform.position;
            gameObject.transform.position = new Vector3(position.x, position.y, position.z + transform.childCount * 0.01f);

            gameObject.AddComponent<MeshFilter>();
            gameObject.GetComponent<MeshFilter>().mesh = mesh;
            lineRenderer.BakeMesh(mesh, Camera.main, true);

            var collider = gameObject.AddComponent<PolygonCollider2D>();
            float distance = lineRenderer.startWidth / 2;

            Vector2[] arraySegmentVertices = new Vector2[4];
            arraySegmentVertices[0] = mesh.vertices[mesh.vertexCount - 4];
            arraySegmentVertices[1] = mesh.vertices[mesh.vertexCount - 3];

            arraySegmentVertices[2] = mesh.vertices[mesh.vertexCount - 1];
            arraySegmentVertices[3] = mesh.vertices[mesh.vertexCount - 2];

            collider.pathCount = 1;
            collider.SetPath(0, arraySegmentVertices);


            gameObject.AddComponent<MeshRenderer>();

            return gameObject.AddComponent<LaserSegment>();
        }
        #endregion

        /// <summary>
        /// Grid coordinates come from the hierarchy: x is the cell's index within its row and y is
        /// the row's index within the grid, so the third cell of the fifth row gives (2, 4).
        /// Nothing is saved off the grid.
        /// </summary>
        private void SaveLaserData()
        {
            if (!IsOnGrid)
            {
                return;
            }

            var itemTransform = transform.parent;
            var cellTransform = itemTransform.parent;

            var positionBase = new Vector2Int(cellTransform.GetSiblingIndex(), cellTransform.parent.GetSiblingIndex());
            var position = itemTransform.position;
            var rotation = itemTransform.rotation.eulerAngles;
            var color = lineRenderer.material.color;
            SaveData?.Invoke(positionBase, position, rotation, color);

            // Remembered so the matching pick-up clears this same cell.
            LastPosition = positionBase;
        }

        private void RemoveLaserData()
        {
            if (!IsOnGrid)
            {
                return;
            }

            RemoveData?.Invoke(LastPosition);
        }
    }
}
