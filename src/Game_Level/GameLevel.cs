using System;
using UnityEngine;
using static Scrpts.Game_Level.GameLevelData;

namespace Scrpts.Game_Level
{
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
}
