/*
 * Builds in code the scene the game scripts expect: a 21×21 grid of cell panels under a canvas, a
 * shop panel, and six backpack slots whose first four hold clones of two laser and two mirror
 * prefabs. It also adds a GameLevel, one level button per level data and a phone text. Private
 * serialized fields are filled by reflection through Set, after AddComponent has run Awake but
 * before the first Engine.RunFrame runs Start. Execute turns a typed line into pointer events, a
 * button press or validator calls, and runs frames so Start, Update and coroutines take effect.
 * Show then prints what the grid holds next to what the current level data records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Scrpts.Game_Level;
using Scrpts.UI;
using Scrpts.UI.Drag___Drop_System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Scrpts.Game_Level.GameLevelData;

namespace Scrpts.Example
{
    /// <summary>
    /// The host's part, which Unity plays for the game: the scene built in code as a scene would hold
    /// it, the player loop, and typed commands delivered as the input and event systems would.
    /// </summary>
    public class Scene : IDisposable
    {
        /// <summary>
        /// Given to every laser's LaserSystem as its serialized laserDistance.
        /// </summary>
        public const float LaserDistance = 1000;
        /// <summary>
        /// Frames run after a drop or a level press (and two more at startup) before the screen is
        /// printed, so Start, Update and coroutines waiting on later frames have run first.
        /// </summary>
        private const int SettleFrames = 6;
        /// <summary>
        /// The pointer moves in equal quarters, with a frame after each: dragging from (0,0) to
        /// (400,0) sets mousePosition to (100,0), (200,0), (300,0) and (400,0).
        /// </summary>
        private const int DragSteps = 4;

        /// <summary>
        /// ColorName looks colours up here by exact equality, so a beam printed as red must carry
        /// exactly (1,0,0).
        /// </summary>
        private static readonly (Color color, string name)[] Lasers = { (new Color(1, 0, 0), "red"), (new Color(0, 0, 1), "blue") };

        private readonly TextWriter screen;
        private readonly Transform grid;
        private readonly Transform shop;
        /// <summary>
        /// Index i is the place named "b" followed by i + 1, so "b1" is index 0.
        /// </summary>
        private readonly List<Transform> backpack = new List<Transform>();
        private readonly List<LevelButtonRenderer> buttons = new List<LevelButtonRenderer>();
        private readonly TMP_Text phone;
        private readonly TMP_InputValidator phoneValidator = new TMP_PhoneNumberValidator();

        public readonly GameLevel Level;

        /// <summary>Works in the folder, as a built player does in its own, and shows the first screen.</summary>
        public Scene(string folder, TextWriter screen)
        {
            this.screen = screen;
            // Relative paths, such as the level data folder created below, then resolve inside the
            // given folder.
            Directory.SetCurrentDirectory(folder);
            Directory.CreateDirectory(@"Data\GameLevels\Grid");

            // Camera.main finds the camera by this tag.
            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            var canvas = new GameObject("Canvas") { tag = "Canvas" }.transform;

            // Child y of the grid is row y, and child x of that row is cell x; Place and Show rely
            // on this order. Cell x,y sits at world (100x, 100y), so "3,2" is at (300,200).
            grid = Make("GridContainer", canvas, default).transform;
            for (int y = 0; y < 21; y++)
            {
                var row = Make($"Row {y}", grid, new Vector3(0, 100 * y, 0)).transform;
                for (int x = 0; x < 21; x++) Panel($"Cell {x}", row, new Vector3(100 * x, 100 * y, 0), PanelUIExtension.Type.GameGrid);
            }
            // Where no beam from the grid reaches: x < 0 and y < 0.
            shop = Panel("Shop", canvas, new Vector3(-200, -200, 0), PanelUIExtension.Type.Shop);
            // Slot i + 1 sits at (-200(i + 1), -500): b1 at (-200,-500), b6 at (-1200,-500).
            for (int i = 0; i < 6; i++) backpack.Add(Panel($"Backpack {i + 1}", canvas, new Vector3(-200 * (i + 1), -500, 0), PanelUIExtension.Type.Backpack));

            // The prefabs stay outside the canvas and far from the grid and shop; Place names none
            // of them, so they are only cloned.
            var prefabs = Make("Prefabs", null, new Vector3(-3000, -3000, 0)).transform;
            var red = LaserPrefab("Red Laser", Lasers[0].color, prefabs, new Vector3(-3000, -3000, 0));
            var blue = LaserPrefab("Blue Laser", Lasers[1].color, prefabs, new Vector3(-2700, -3000, 0));
            var small = MirrorPrefab("Small Mirror", MirrorType.Small, 30, prefabs, new Vector3(-2400, -3000, 0));
            var large = MirrorPrefab("Large Mirror", MirrorType.Large, 45, prefabs, new Vector3(-2100, -3000, 0));
            // Each prefab with its start angle about z, for slots b1 to b4: red laser at 0°, blue
            // at 90°, small mirror at 45°, large mirror at 135°.
            var filled = new[] { (red, 0), (blue, 90), (small, 45), (large, 135) };
            for (int i = 0; i < filled.Length; i++)
                UnityEngine.Object.Instantiate(filled[i].Item1, backpack[i].position, Quaternion.Euler(new Vector3(0, 0, filled[i].Item2)), backpack[i]);

            // AddComponent has already run Awake, so the fields Set fills below are unset during
            // Awake but are set before any Start.
            Level = new GameObject("GameLevel").AddComponent<GameLevel>();
            Set(Level, "GridContainer", grid);
            // Each laser prefab is paired with the colour its beam material carries, and each
            // mirror prefab with the type its MirrorSystem carries.
            Set(Level, "Prefabs", new ObjectsPrefabs
            {
                LaserPrefabs = new[] { new LaserPrefab { Prefab = red, LaserColor = Lasers[0].color }, new LaserPrefab { Prefab = blue, LaserColor = Lasers[1].color } },
                MirrorPrefabs = new[] { new MirrorPrefab { Prefab = small, MirrorType = MirrorType.Small }, new MirrorPrefab { Prefab = large, MirrorType = MirrorType.Large } }
            });

            var levelButtons = new GameObject("Level Buttons").AddComponent<LevelButtonSystem>();
            // One button per level data; the same index i goes to both the renderer and the
            // system, so button 1 stands for index 0.
            for (int i = 0; i < Level.GameLevelDatas.Length; i++)
            {
                var label = new GameObject($"Level Button {i + 1}", typeof(TMP_Text));
                var button = label.AddComponent<LevelButtonRenderer>();
                // The level buttons line printed at startup reads each title back from this same
                // TMP_Text.
                Set(button, "buttonLevelTitleText", label.GetComponent<TMP_Text>());
                button.Init(i);
                levelButtons.Init(i);
                buttons.Add(button);
            }

            phone = new GameObject("Phone Number", typeof(TMP_Text)).GetComponent<TMP_Text>();

            // The first of these frames runs Start on every behaviour created above.
            RunFrames(SettleFrames + 2);
            screen.WriteLine("level buttons: " + string.Join(" ", buttons.Select(b => b.GetComponent<TMP_Text>().text)));
            Show();
        }

        /// <summary>Runs one typed command, then shows the screen; an unknown one changes nothing.</summary>
        public void Execute(string line)
        {
            // Empty entries are dropped, so extra spaces do not change the word count: "drag  b1
            // 3,2" still has three words.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // An unknown place makes Place return null, so the type pattern fails and the line
            // falls through to the unknown-command branch. For example, "drag b9 shop" prints
            // unknown command, since there are only six slots.
            if (words.Length == 3 && words[0] == "drag" && Place(words[1]) is Transform from && Place(words[2]) is Transform to)
            {
                var item = ItemAt(from);
                // An empty place is reported, and the screen is not shown again.
                if (item == null)
                {
                    screen.WriteLine($"no item at {words[1]}");
                    return;
                }
                // The drop point is the target place's world position, e.g. (300,200) for "3,2".
                Drag(item, to.position);
            }
            else if (words.Length == 2 && words[0] == "level" && int.TryParse(words[1], out int n) && n >= 1 && n <= buttons.Count)
            {
                // Numbers count from one: "level 2" presses buttons[1], whose Init got index 1.
                buttons[n - 1].ShowIndex();
                RunFrames(SettleFrames);
            }
            else if (words.Length == 2 && words[0] == "phone")
            {
                // As TMP_InputField does: the validator writes each accepted character into the text.
                string text = phone.text;
                // Input is added after what is already there, so successive phone commands build
                // one text. Validate's returned character is unused; only the text it changes
                // through ref counts.
                int caret = text.Length;
                foreach (char ch in words[1]) phoneValidator.Validate(ref text, ref caret, ch);
                phone.text = text;
            }
            else
            {
                screen.WriteLine($"unknown command: {line}");
                return;
            }
            Show();
        }

        /// <summary>The pointer goes down on the item, drags it to the point with frames between, and goes up.</summary>
        public void Drag(ObjectUIExtension item, Vector2 to)
        {
            // The same event data travels through pointer down, every drag step and pointer up.
            var pointer = new PointerEventData();
            Vector2 from = item.transform.position;
            ((IPointerDownHandler)item).OnPointerDown(pointer);
            // A frame runs between pointer down and the first move, and after each move.
            Engine.RunFrame();
            for (int step = 1; step <= DragSteps; step++)
            {
                // ScreenToWorldPoint maps pixels one to one onto world units (see Camera), so this
                // path stays in world coordinates.
                Input.mousePosition = from + (to - from) * ((float)step / DragSteps);
                ((IDragHandler)item).OnDrag(pointer);
                Engine.RunFrame();
            }
            ((IPointerUpHandler)item).OnPointerUp(pointer);
            // The settle frames let whatever the drop started run before anything is printed.
            RunFrames(SettleFrames);
        }

        /// <summary>A grid cell "x,y", a backpack slot "b1"…, or "shop".</summary>
        public Transform Place(string name)
        {
            var cell = name.Split(',');
            // "3,2" gives row 2, cell 3. A pair outside 0 to 20, such as "3,25", fails here and,
            // being neither a slot nor the shop, gives null.
            if (cell.Length == 2 && int.TryParse(cell[0], out int x) && int.TryParse(cell[1], out int y) && x >= 0 && x < 21 && y >= 0 && y < 21)
                return grid.GetChild(y).GetChild(x);
            // "b1" to "b6" map to indexes 0 to 5; "b0" and "b7" give null.
            if (name.Length > 1 && name[0] == 'b' && int.TryParse(name.Substring(1), out int slot) && slot >= 1 && slot <= backpack.Count)
                return backpack[slot - 1];
            return name == "shop" ? shop : null;
        }

        /// <summary>
        /// The last child is the one on top; an empty place gives null.
        /// </summary>
        public ObjectUIExtension ItemAt(Transform place) =>
            place.childCount == 0 ? null : place.GetChild(place.childCount - 1).GetComponent<ObjectUIExtension>();

        /// <summary>The game closes: every object is destroyed, and the game level saves the levels.</summary>
        public void Dispose()
        {
            // Only roots are destroyed, since destroying a root takes its children with it.
            foreach (var root in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
                UnityEngine.Object.Destroy(root.gameObject);
            // Destroy only queues; the objects go, and their OnDestroy runs, during this frame.
            Engine.RunFrame();
        }

        private void Show()
        {
            // GameLevelIndex counts from zero but is shown from one.
            screen.WriteLine($"level {Level.GameLevelIndex + 1}");
            for (int y = 0; y < 21; y++)
                for (int x = 0; x < 21; x++)
                    for (int i = 0; i < grid.GetChild(y).GetChild(x).childCount; i++)
                    {
                        var item = grid.GetChild(y).GetChild(x).GetChild(i);
                        // Degrees about z, printed rounded, so 89.99 shows as 90.
                        var angle = item.rotation.eulerAngles.z;
                        // In the prefabs built here, a laser item's first child carries the
                        // LineRenderer and a mirror item's first child carries the MirrorSystem;
                        // that is what tells the two apart.
                        if (item.GetChild(0).TryGetComponent(out LineRenderer beam))
                        {
                            // Each beam point is printed with x and y rounded to whole units, as
                            // "(300,200)".
                            var points = Enumerable.Range(0, beam.positionCount).Select(p => $"({beam.GetPosition(p).x:0},{beam.GetPosition(p).y:0})");
                            screen.WriteLine($"laser {ColorName(beam.material.color)} at {x},{y} angle {angle:0} beam {string.Join(" ", points)}");
                        }
                        else screen.WriteLine($"mirror {item.GetChild(0).GetComponent<MirrorSystem>().MirrorType} at {x},{y} angle {angle:0}");
                    }
            screen.WriteLine($"phone: {phone.text}");
            // Cells whose ObjectType is None are skipped. The position printed is the one the
            // record holds, so it can be checked against the grid lines above.
            var recorded = Level.GameLevelDatas[Level.GameLevelIndex].Rows.SelectMany(row => row.Cells).Where(cell => cell.ObjectType != ObjectType.None)
                .Select(cell => cell.ObjectType == ObjectType.Laser
                    ? $"laser {ColorName(cell.LaserObject.LaserColor)} at {cell.LaserObject.Position.x},{cell.LaserObject.Position.y} angle {cell.LaserObject.Rotation.z:0}"
                    : $"mirror {cell.MirrorObject.MirrorType} at {cell.MirrorObject.Position.x},{cell.MirrorObject.Position.y} angle {cell.MirrorObject.Rotation.z:0}");
            screen.WriteLine("recorded: " + string.Join("; ", recorded));
        }

        /// <summary>
        /// An unmatched colour gives the default tuple, whose name is null, so the colour's own
        /// text is printed instead.
        /// </summary>
        private static string ColorName(Color color) => Lasers.FirstOrDefault(laser => laser.color == color).name ?? color.ToString();

        private static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame();
        }

        /// <summary>
        /// Position is set after SetParent, so it is a world position whatever the parent.
        /// </summary>
        private static GameObject Make(string name, Transform parent, Vector3 position, params Type[] components)
        {
            var gameObject = new GameObject(name, components);
            gameObject.transform.SetParent(parent);
            gameObject.transform.position = position;
            return gameObject;
        }

        private static Transform Panel(string name, Transform parent, Vector3 position, PanelUIExtension.Type type)
        {
            // The serialized type field gives the panel's kind: game grid, shop or backpack.
            var panel = Make(name, parent, position, typeof(RectTransform), typeof(PanelUIExtension));
            Set(panel.GetComponent<PanelUIExtension>(), "type", type);
            return panel.transform;
        }

        /// <summary>A 100×100 item that the backpack starts with.</summary>
        private static GameObject Item(string name, Transform parent, Vector3 position)
        {
            var item = Make(name, parent, position, typeof(RectTransform), typeof(Image), typeof(ObjectUIExtension));
            ((RectTransform)item.transform).sizeDelta = new Vector2(100, 100);
            // Items start as backpack content, matching the slots they are cloned into.
            item.GetComponent<ObjectUIExtension>().type = PanelUIExtension.Type.Backpack;
            return item;
        }

        private static GameObject LaserPrefab(string name, Color color, Transform parent, Vector3 position)
        {
            var item = Item(name, parent, position);
            var laser = Make("Laser", item.transform, position, typeof(LineRenderer));
            var line = laser.GetComponent<LineRenderer>();
            // Show reads the colour on this material back through ColorName.
            line.material = new Material { color = color };
            line.startWidth = 10;
            Set(laser.AddComponent<LaserSystem>(), "laserDistance", LaserDistance);
            // The laser gets a 40×40 square body carrying NonReflectiveObject.
            Outline(Make("Body", laser.transform, position, typeof(PolygonCollider2D), typeof(NonReflectiveObject)), 20, 20);
            Set(item.AddComponent<LaserRenderer>(), "system", laser.GetComponent<LaserSystem>());
            return item;
        }

        private static GameObject MirrorPrefab(string name, MirrorType type, float halfLength, Transform parent, Vector3 position)
        {
            var item = Item(name, parent, position);
            var mirror = Make("Mirror", item.transform, position, typeof(MirrorSystem), typeof(PolygonCollider2D));
            mirror.GetComponent<MirrorSystem>().MirrorType = type;
            // This makes a thin rectangle 2·halfLength long and 4 thick: 60×4 for the small mirror
            // and 90×4 for the large.
            Outline(mirror, halfLength, 2);
            Set(item.AddComponent<MirrorRenderer>(), "system", mirror.GetComponent<MirrorSystem>());
            return item;
        }

        private static void Outline(GameObject gameObject, float halfWidth, float halfHeight)
        {
            var collider = gameObject.GetComponent<PolygonCollider2D>();
            collider.pathCount = 1;
            // One closed path: the rectangle's corners, counterclockwise around the object's
            // origin.
            collider.SetPath(0, new[] { new Vector2(-halfWidth, -halfHeight), new Vector2(halfWidth, -halfHeight), new Vector2(halfWidth, halfHeight), new Vector2(-halfWidth, halfHeight) });
        }

        /// <summary>Sets a serialized field, private or not, as Unity's scene loader does.</summary>
        private static void Set(object target, string field, object value)
        {
            // A base class's private field is found only through that class's own type, so each
            // type up the chain is searched in turn. A name found nowhere sets nothing.
            for (var type = target.GetType(); type != null; type = type.BaseType)
                if (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is { } info)
                {
                    info.SetValue(target, value);
                    return;
                }
        }
    }
}
