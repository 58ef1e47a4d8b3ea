/*
 * Checks that the level handler's read and save round-trip the game's level data. Each test makes
 * its own temporary folder current and creates a Data\GameLevels\Grid folder there before calling
 * the handler. Dispose then deletes the whole folder. One test reads with nothing saved and
 * expects 24 empty 21 by 21 grids. The other saves a laser and a mirror into the level at index 3
 * and reads them back both synchronously and asynchronously.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Scrpts.Game_Level;
using UnityEngine;
using Xunit;
using static Scrpts.Game_Level.GameLevelData;

// The stand-in, like Unity's scene, is shared by all tests: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scrpts.Tests
{
    public class GameLevelHandlerTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public GameLevelHandlerTests()
        {
            Directory.SetCurrentDirectory(folder);
            Directory.CreateDirectory(@"Data\GameLevels\Grid");
        }

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void WithNoFileThereAre24BlankLevels()
        {
            var levels = GameLevelHandler.ReadData();

            Assert.Equal(24, levels.Length);
            Assert.All(levels, level =>
            {
                Assert.Equal(21, level.Rows.Length);
                Assert.All(level.Rows, row => Assert.All(row.Cells, cell => Assert.Equal(ObjectType.None, cell.ObjectType)));
                Assert.All(level.Rows, row => Assert.Equal(21, row.Cells.Length));
            });
        }

        [Fact]
        public async Task SavedLaserAndMirrorComeBack()
        {
            var levels = GameLevelHandler.ReadData();
            // Position (5,4) is stored at Rows[4].Cells[5], row by y and cell by x. World values
            // of 100 times the cell keep each number distinct, so a swapped x and y would fail the
            // checks below.
            var laser = new LaserData { Position = new Vector2Int(5, 4), WorldPosition = new Vector3(500, 400, 0), Rotation = new Vector3(0, 0, 90), LaserColor = new Color(0, 0, 1) };
            var mirror = new MirrorData { Position = new Vector2Int(7, 6), WorldPosition = new Vector3(700, 600, 0), Rotation = new Vector3(0, 0, 135), MirrorType = MirrorType.Large };
            levels[3].Rows[4].Cells[5] = new CellData { ObjectType = ObjectType.Laser, LaserObject = laser };
            levels[3].Rows[6].Cells[7] = new CellData { ObjectType = ObjectType.Mirror, MirrorObject = mirror };

            levels.SaveData();

            // Each of the two reads must give back the values written above.
            foreach (var read in new[] { GameLevelHandler.ReadData(), await GameLevelHandler.ReadDataAsync() })
            {
                Assert.Equal(24, read.Length);
                var laserCell = read[3].Rows[4].Cells[5];
                Assert.Equal(ObjectType.Laser, laserCell.ObjectType);
                Assert.Equal((5, 4), (laserCell.LaserObject.Position.x, laserCell.LaserObject.Position.y));
                Assert.Equal((500f, 90f), (laserCell.LaserObject.WorldPosition.x, laserCell.LaserObject.Rotation.z));
                Assert.Equal(laser.LaserColor, laserCell.LaserObject.LaserColor);
                var mirrorCell = read[3].Rows[6].Cells[7];
                Assert.Equal(ObjectType.Mirror, mirrorCell.ObjectType);
                Assert.Equal((MirrorType.Large, 135f), (mirrorCell.MirrorObject.MirrorType, mirrorCell.MirrorObject.Rotation.z));
                // A neighbouring cell stays empty, so the save changed only the two cells that
                // were written.
                Assert.Equal(ObjectType.None, read[3].Rows[4].Cells[4].ObjectType);
            }
        }
    }
}
