/*
 * Drives the example scene with the text commands a player would type and checks the lines it
 * prints. Each test gets a fresh temporary folder and a Scene that writes to an in-memory screen.
 * Run clears that screen first, so it returns only what one command printed. Cells map to world
 * points at 100 units a step, so 2,3 is (200,300), and an unblocked beam in these tests runs 1000
 * units.
 */
using System;
using System.IO;
using Scrpts.Example;
using Scrpts.Game_Level;
using UnityEngine;
using Xunit;
using static Scrpts.Game_Level.GameLevelData;

namespace Scrpts.Tests
{
    /// <summary>What a player does, typed into the example's scene.</summary>
    public class SceneTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;
        private readonly StringWriter screen = new StringWriter();
        private Scene scene;

        public SceneTests() => scene = new Scene(folder, screen);

        public void Dispose()
        {
            scene.Dispose();
            Directory.Delete(folder, true);
        }

        private string Run(string command)
        {
            screen.GetStringBuilder().Clear();
            scene.Execute(command);
            return screen.ToString();
        }

        [Fact]
        public void LaserDroppedOnTheGridDrawsAStraightBeamOfItsDistanceAndIsRecorded()
        {
            var shown = Run("drag b1 2,3");

            Assert.Contains("laser red at 2,3 angle 0 beam (200,300) (1200,300)", shown);
            Assert.Contains("recorded: laser red at 2,3 angle 0", shown);
        }

        [Fact]
        public void DroppedMirrorRedrawsEveryLaserTurningTheirBeamsWithTheDistanceLeft()
        {
            Run("drag b1 2,3");
            Run("drag b2 5,0");

            var shown = Run("drag b3 5,3");

            // Red goes 300 to the mirror at (500,300) and turns for the 700 left. Blue goes 300 up
            // to the same mirror and then 700 along x, so each beam covers 1000 in all.
            Assert.Contains("laser red at 2,3 angle 0 beam (200,300) (500,300) (500,1000)", shown);
            Assert.Contains("laser blue at 5,0 angle 90 beam (500,0) (500,300) (1200,300)", shown);
        }

        [Fact]
        public void BeamStopsAtAnotherLasersBody()
        {
            Run("drag b2 6,5");

            // The red beam stops at x 580, which is 20 short of the blue laser's centre at 600.
            Assert.Contains("laser red at 1,5 angle 0 beam (100,500) (580,500)", Run("drag b1 1,5"));
        }

        [Fact]
        public void LevelButtonRebuildsItsLevelWhereABeamTurnedBackStopsAtItsOwnLaser()
        {
            // This reads the screen before any Run, so it checks what the constructor printed.
            Assert.Contains("level buttons: 1 2 3 4 5 6 7 8 9 10 11 12 13 14 15 16 17 18 19 20 21 22 23 24", screen.ToString());
            Run("drag b1 2,3");
            // Index 1 is level 2. Its cells are written straight into the scene's data, so level 2
            // shows them without any drag.
            var level2 = scene.Level.GameLevelDatas[1].Rows[5].Cells;
            level2[1] = new CellData { ObjectType = ObjectType.Laser, LaserObject = new LaserData { Position = new Vector2Int(1, 5), WorldPosition = new Vector3(100, 500, 0), LaserColor = new Color(1, 0, 0) } };
            level2[4] = new CellData { ObjectType = ObjectType.Mirror, MirrorObject = new MirrorData { Position = new Vector2Int(4, 5), WorldPosition = new Vector3(400, 500, 0), Rotation = new Vector3(0, 0, 90), MirrorType = MirrorType.Large } };

            var shown = Run("level 2");

            Assert.Contains("level 2", shown);
            Assert.DoesNotContain("at 2,3", shown);
            // The beam goes 300 to the mirror and comes back 280, stopping at 120, 20 short of its
            // own laser at 100. That uses 580 of the 1000 units.
            Assert.Contains("laser red at 1,5 angle 0 beam (100,500) (400,500) (120,500)", shown);
            Assert.Contains("mirror Large at 4,5 angle 90", shown);
            Assert.Contains("laser red at 2,3 angle 0", Run("level 1"));
        }

        [Fact]
        public void ItemDroppedOnTheShopOrOutOfReachGoesBack()
        {
            var backpack = scene.Place("b1");
            var laser = scene.ItemAt(backpack);

            Run("drag b1 shop");
            Assert.Same(backpack, laser.transform.parent);

            // (5000,-5000) lies far off the grid, which is the out-of-reach case.
            scene.Drag(laser, new Vector2(5000, -5000));
            Assert.Same(backpack, laser.transform.parent);
        }

        [Fact]
        public void ItemDroppedAmongPanelsLandsOnTheNearestEmptyOne()
        {
            Run("drag b3 2,2");

            // (210,200) is nearest cell 2,2, which the first mirror holds, so this item lands on
            // the empty cell 3,2.
            scene.Drag(scene.ItemAt(scene.Place("b4")), new Vector2(210, 200));

            Assert.Contains("mirror Large at 3,2 angle 135", Run("level 1"));

            Run("drag b1 0,0");
            Run("drag b2 0,0");
            // The second drop onto the taken cell 0,0 still leaves it with one child.
            Assert.Equal(1, scene.Place("0,0").childCount);
        }

        [Fact]
        public void PickingAnItemUpClearsItsCell()
        {
            Run("drag b1 2,3");

            var shown = Run("drag 2,3 b5");

            Assert.DoesNotContain("at 2,3", shown);
            Assert.NotNull(scene.ItemAt(scene.Place("b5")));
        }

        [Fact]
        public void AfterQuitANewSceneRebuildsLevel1FromTheSavedFile()
        {
            Run("drag b1 2,3");
            scene.Dispose();
            screen.GetStringBuilder().Clear();

            // The new scene reads the same folder and must rebuild level 1 with the laser dropped
            // before Dispose.
            scene = new Scene(folder, screen);

            Assert.Contains("laser red at 2,3 angle 0 beam (200,300) (1200,300)", screen.ToString());
        }

        [Fact]
        public void PhoneFieldFormatsTypedDigitsAndRefusesALetter()
        {
            // Three digits show as "(555) " with a trailing space. The letter leaves the field as
            // it was, and seven more digits complete "(555) 123-4567". Line endings are normalized
            // so the checks hold on any platform.
            Assert.Contains("phone: (555) \n", Run("phone 555").ReplaceLineEndings("\n"));
            Assert.Contains("phone: (555) \n", Run("phone a").ReplaceLineEndings("\n"));
            Assert.Contains("phone: (555) 123-4567\n", Run("phone 1234567").ReplaceLineEndings("\n"));
        }
    }
}
