using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Scrpts.UI;
using Scrpts.UI.Drag___Drop_System;
using UnityEngine;
using static Scrpts.Game_Level.GameLevelData;

namespace Scrpts.Game_Level
{
    public enum MirrorType { Small, Large }

    [Serializable]
    public class LaserPrefab
    {
        public GameObject Prefab;
        public Color LaserColor;
    }

    [Serializable]
    public class MirrorPrefab
    {
        public GameObject Prefab;
        public MirrorType MirrorType;
    }

    [Serializable]
    public class ObjectsPrefabs
    {
        public LaserPrefab[] LaserPrefabs;
        public MirrorPrefab[] MirrorPrefabs;
    }
    
    /// <summary>
    /// Contents of one grid cell: a type plus laser or mirror data, with None meaning empty.
    /// </summary>
    [Serializable]
    public class CellData
    {
        public ObjectType ObjectType = ObjectType.None;
        public LaserData LaserObject;
        public MirrorData MirrorObject;
    }

    public class GameLevel : MonoBehaviour
    {
        public static Action<int> UpdateLevel;
        
        [Header("UI Properties")]
        [SerializeField] private Transform GridContainer;

        [Header("Properties")]
        public int GameLevelIndex;
        
        [Header("Prefabs To Load")]
        [SerializeField] private ObjectsPrefabs Prefabs;
        
        [Header("Debug (Readonly)")]
        public GameLevelData[] GameLevelDatas;

        #region INIT
        
        private void Awake()
        {
            // LoadData
            GameLevelDatas = GameLevelHandler.ReadData();
            
            // Register Events
            UpdateLevel += OnUpdateIndex;
            LaserSystem.SaveData += UpdateLaserData;
            MirrorSystem.SaveData += UpdateMirrorData;
            LaserSystem.RemoveData += ClearAt;
            MirrorSystem.RemoveData += ClearAt;
        }

        private void OnDestroy()
        {
            // Save Data
            GameLevelDatas.SaveData();

            // Unregister Events
            LaserSystem.RemoveData -= ClearAt;
            MirrorSystem.RemoveData -= ClearAt;
            
            LaserSystem.SaveData -= UpdateLaserData;
            MirrorSystem.SaveData -= UpdateMirrorData;
            UpdateLevel -= OnUpdateIndex;
        }

        private System.Collections.IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            UpdateLevel.Invoke(0);
        }
        
        #endregion
        
        
        #region Updating

        private void OnUpdateIndex(int index)
        {
            GameLevelIndex = index;
            
            ClearGameGrid();
            UpdateGrid();
        }
        
        #endregion
        
        #region Clearing
        
        private void ClearGameGrid()
        {
            for (int i = 0; i < GridContainer.childCount; i++)
            {
                Transform row = GridContainer.GetChild(i);
                for (int j = 0; j < row.childCount; j++)
                {
                    Transform cell = row.GetChild(j);
                    for (int k = 0; k < cell.childCount; k++)
                    {
                        Destroy(cell.GetChild(k).gameObject);
                    }
                }
            }
        }
        
        #endregion
        
        #region Rebuilding
        
        private void UpdateGrid()
        {
            GameLevelData levelData = GameLevelDatas[GameLevelIndex];
            
            for (int i = 0; i < levelData.Rows.Length; i++)
            {
                RowData rowData = levelData.Rows[i];
                for (int j = 0; j < rowData.Cells.Length; j++)
                {
                    CellData cellData = rowData.Cells[j];
                    if (cellData.ObjectType == ObjectType.None) continue;
                    
                    switch (cellData.ObjectType)
                    {
                        case ObjectType.Laser:
                            LaserData laser = cellData.LaserObject;
                            Debug.Log($"Load New Data [Laser], [{laser.Position}, {laser.WorldPosition}, {laser.Rotation}, {laser.LaserColor}]");
                            LaserPrefab prefab = Prefabs.LaserPrefabs.FirstOrDefault(laserPrefab => laserPrefab.LaserColor == laser.LaserColor);
                            if (prefab == null)
                            {
                                prefab = Prefabs.LaserPrefabs[0];
                            }
                            
                            ObjectUIExtension inst = Instantiate(prefab.Prefab, laser.WorldPosition, Quaternion.Euler(laser.Rotation), GridContainer.GetChild(laser.Position.y).GetChild(laser.Position.x)).GetComponent<ObjectUIExtension>();
                            StartCoroutine(InitProperties(inst));
                            break;
                        case ObjectType.Mirror:
                            MirrorData mirror = cellData.MirrorObject;
                            Debug.Log($"Load New Data [Mirror], [{mirror.Position}, {mirror.WorldPosition}, {mirror.Rotation}, {mirror.MirrorType}]");
                            MirrorPrefab prefab2 = Prefabs.MirrorPrefabs.FirstOrDefault(mirrorPrefab => mirrorPrefab.MirrorType == mirror.MirrorType);
                            if (prefab2 == null)
                            {
                                prefab2 = Prefabs.MirrorPrefabs[0];
                            }
                            
                            ObjectUIExtension inst2 = Instantiate(prefab2.Prefab, mirror.WorldPosition, Quaternion.Euler(mirror.Rotation), GridContainer.GetChild(mirror.Position.y).GetChild(mirror.Position.x)).GetComponent<ObjectUIExtension>();
                            StartCoroutine(InitProperties(inst2));
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private System.Collections.IEnumerator InitProperties(ObjectUIExtension objectUIExtension)
        {
            objectUIExtension.type = PanelUIExtension.Type.GameGrid;

            yield return new WaitForEndOfFrame();
            
            objectUIExtension.OnPointerDown(null);
            objectUIExtension.OnDrag(null);
            objectUIExtension.OnPointerUp(null);

            yield return new WaitForEndOfFrame();
            
            if (objectUIExtension.TryGetComponent<LaserRenderer>(out var laserRenderer))
            {
                laserRenderer.OnDropDown();
            }
            
            if (objectUIExtension.TryGetComponent<MirrorRenderer>(out var mirrorRenderer))
            {
                mirrorRenderer.OnDropDown();
            }
        }
        
        private void ClearAt(Vector2Int Position)
        {
            Debug.Log($"{Position} Sync Object Position (Remove Data)");
            CellData target = GameLevelDatas[GameLevelIndex].Rows[Position.y].Cells[Position.x];
            target.ObjectType = ObjectType.None;
            target.MirrorObject = null;
            target.LaserObject = null;
        }
        
        private void UpdateLaserData(Vector2Int Position, Vector3 WorldPosition, Vector3 Rotation, Color LaserColor)
        {
            Debug.Log($"{Position} Sync Laser Position");
            CellData target = GameLevelDatas[GameLevelIndex].Rows[Position.y].Cells[Position.x];
            target.ObjectType = ObjectType.Laser;
            LaserData laser = new LaserData()
            {
                Position = Position,
                WorldPosition = WorldPosition,
                Rotation = Rotation,
                LaserColor = LaserColor
            };
            
            target.LaserObject = laser;
        }
        
        private void UpdateMirrorData(Vector2Int Position, Vector3 WorldPosition, Vector3 Rotation, MirrorType MirrorType)
        {
            Debug.Log($"{Position} Sync Mirror Position");
            CellData target = GameLevelDatas[GameLevelIndex].Rows[Position.y].Cells[Position.x];
            target.ObjectType = ObjectType.Mirror;
            
            MirrorData mirror = new MirrorData()
            {
                Position = Position,
                WorldPosition = WorldPosition,
                Rotation = Rotation,
                MirrorType = MirrorType
            };
            
            target.MirrorObject = mirror;
        }
        
        #endregion
    }
    
    [Serializable]
    public class GameLevelData
    {
        public enum ObjectType { None, Laser, Mirror }

        public RowData[] Rows;
        
        public GameLevelData()
        {
            Rows = new RowData[21];
            for (int i = 0; i < Rows.Length; i++)
            {
                Rows[i] = new RowData();
            }
        }
    }
    
    public class GameLevelsData
    {
        public GameLevelData[] levels;

        public GameLevelsData(GameLevelData[] data)
        {
            levels = new GameLevelData[data.Length];
            data.CopyTo(levels, 0);
        }

        public GameLevelData[] GetLevels()
        {
            return levels;
        }
    }
    public static class GameLevelHandler
    {
        private const string Path = @"Data\GameLevels\Grid";
        private const string EditorPath = @"D:\Projects\Unity\Projects\Gra_2D_Zlecenie\Assets\Data";
        private const string FileName = @"GameLevelData.json";
        
        public static void SaveData(this GameLevelData[] data)
        {
            string path = GetPath();
            
            GameLevelsData levelsData = new GameLevelsData(data);
            string json = JsonUtility.ToJson(levelsData);
            System.IO.File.WriteAllText(path, json);
        }
        
        public static async void SaveDataAsync(this GameLevelData[] data)
        {
            string path = GetPath();
            
            GameLevelsData levelsData = new GameLevelsData(data);
            string json = JsonUtility.ToJson(levelsData);
            await System.IO.File.WriteAllTextAsync(path, json);
        }

        public static GameLevelData[] ReadData()
        {
            string path = GetPath();

            if (!FileExist(path)) return GenerateBlankArray();

            string allText = System.IO.File.ReadAllText(path);
            
            GameLevelsData levelsData = JsonUtility.FromJson<GameLevelsData>(allText);

            GameLevelData[] ret = levelsData.GetLevels();

            if (ret.Length == 0) return GenerateBlankArray();
            return ret;
        }
        
        public static async Task<GameLevelData[]> ReadDataAsync()
        {
            string path = GetPath();

            if (!FileExist(path)) return GenerateBlankArray();

            string allText = await System.IO.File.ReadAllTextAsync(path);
            
            GameLevelsData levelsData = JsonUtility.FromJson<GameLevelsData>(allText);

            GameLevelData[] ret = levelsData.GetLevels();

            if (ret.Length == 0) return GenerateBlankArray();
            return ret;
        }

        private static GameLevelData ReadLevelData(int index)
        {
            string allText = System.IO.File.ReadAllText(GetPath());
            
            GameLevelsData levelsData = JsonUtility.FromJson<GameLevelsData>(allText);
            
            return levelsData.GetLevels()[index];
        }
        
        private static async Task<GameLevelData> ReadLevelDataAsync(int index)
        {
            string allText = await System.IO.File.ReadAllTextAsync(GetPath());

            GameLevelsData levelsData = JsonUtility.FromJson<GameLevelsData>(allText);

            return levelsData.GetLevels()[index];
        }

        private static GameLevelData[] GenerateBlankArray()
        {
            GameLevelData[] ret = new GameLevelData[24];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = new GameLevelData();
            }
            return ret;
        }
        
        private static bool FileExist(string path)
        {
            return System.IO.File.Exists(path);
        }
        
        private static string GetPath()
        {
            string path = Path;
            
            #if UNITY_EDITOR
            path = EditorPath;
            #endif
            
            Debug.Log(path);
            return System.IO.Path.Combine(path, FileName);
        }
    }
    
    [Serializable]
    public class LaserData
    {
        public Vector2Int Position;
        public Vector3 WorldPosition;
        public Vector3 Rotation;
        public Color LaserColor;
    }
    
    [Serializable]
    public class MirrorData
    {
        public Vector2Int Position;
        public Vector3 WorldPosition;
        public Vector3 Rotation;
        public MirrorType MirrorType;
    }
    
    [Serializable]
    public class RowData
    {
        public CellData[] Cells;
        
        public RowData()
        {
            Cells = new CellData[21];
            for (int i = 0; i < Cells.Length; i++)
            {
                Cells[i] = new CellData();
            }
        }
    }
}
