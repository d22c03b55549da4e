/*
 * Exercises EditGenerator, which keeps level packages as JSON arrays of Data.Level in
 * Assets/Data/text/<package>_package.txt, relative to the current directory. The constructor makes
 * a fresh random temp folder current, and Dispose restores the old directory and deletes the
 * folder, so no package file carries over between tests. Game.Logs is cleared so that log
 * assertions see only this test's lines. The helpers write fixture packages, read results back
 * with JsonFx, and check generated levels. First-blockcount pieces must cover the free cells
 * exactly, every piece must have a size within range and be connected through triangle neighbours,
 * and index must be a permutation of the piece positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JsonFx.Json;
using Xunit;

[Collection("Game")]
public class EditorTests : IDisposable
{
    readonly string directory = Environment.CurrentDirectory;
    readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly EditGenerator editor = new EditGenerator();

    public EditorTests()
    {
        // The text folder must exist even before anything is written, because the refusal test
        // lists its files.
        Directory.CreateDirectory(Path.Combine(folder, "Assets/Data/text"));
        // The current directory is process-wide state. This is one more reason these tests share
        // the "Game" collection and run one at a time.
        Environment.CurrentDirectory = folder;
        Game.Logs.Clear();
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = directory;
        Directory.Delete(folder, true);
    }

    static string PathOf(string package)
    {
        return "Assets/Data/text/" + package + "_package.txt";
    }

    static Data.Level[] Read(string package)
    {
        return JsonReader.Deserialize<Data.Level[]>(File.ReadAllText(PathOf(package)));
    }

    static void Write(string package, params Data.Level[] levels)
    {
        File.WriteAllText(PathOf(package), JsonWriter.Serialize(levels));
    }

    /// <summary>
    /// Width acts as a marker for following a fixture level through reordering. Index holds the two
    /// entries 0 and 1.
    /// </summary>
    static Data.Level Level(int width, params byte[][] pieces)
    {
        return new Data.Level { width = width, level = pieces, index = new byte[] { 0, 1 } };
    }

    /// <summary>
    /// Runs a flood fill over the piece's cells using triangle adjacency. Each cell links to its
    /// left and right neighbours in the same row, plus one vertical neighbour. That neighbour is
    /// the row above when x + y is even, and the row below otherwise; isReverse swaps the two.
    /// Example with width 5: cell 6 at (1,1) links up to 1, and cell 7 at (2,1) links down to 12.
    /// An off-board index such as -4 never matches a piece cell, so it is never reached.
    /// </summary>
    static void AssertConnected(byte[] piece, int width, bool isReverse)
    {
        List<int> reached = new List<int> { piece[0] };
        for (int i = 0; i < reached.Count; i++)
        {
            int x = reached[i] % width;
            bool down = ((x + reached[i] / width) % 2 == 0) != isReverse;
            int[] neighbours = { x > 0 ? reached[i] - 1 : -1, x < width - 1 ? reached[i] + 1 : -1, reached[i] + (down ? -width : width) };
            reached.AddRange(neighbours.Where(cell => piece.Any(item => item == cell) && !reached.Contains(cell)).ToList());
        }
        // If every cell was reached, the counts are equal. A disconnected piece leaves some cells
        // out of reached.
        Assert.Equal(piece.Length, reached.Count);
    }

    static void AssertPieces(Data.Level level, IEnumerable<int> free, int minBlockTile, int maxBlockTile)
    {
        // Only the first blockcount pieces must tile the free cells, with no gap and no overlap.
        // Pieces beyond that count are checked only for size and connection.
        IEnumerable<int> covered = level.level.Take(level.blockcount).SelectMany(piece => piece.Select(cell => (int)cell));
        Assert.Equal(free.OrderBy(cell => cell), covered.OrderBy(cell => cell));
        foreach (byte[] piece in level.level)
        {
            Assert.InRange(piece.Length, minBlockTile, maxBlockTile);
            AssertConnected(piece, level.width, level.isReverse);
        }
        Assert.Equal(Enumerable.Range(0, level.level.Length), level.index.Select(item => (int)item).OrderBy(item => item));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GeneratorLevelAppendsLevelsCoveringTheBoard(bool isReverse)
    {
        // Arguments are positional. The 5 × 4 board has 20 cells, split into blockcount 4 pieces
        // of 4–6 tiles. The value 2 adds two more pieces, making 6, and true sets isDouble,
        // isRotate and isFake. The first call makes 2 levels and the second call appends 1.
        editor.GeneratorLevel("edit", 2, 5, 5, 4, 4, 4, 6, 4, 999, true, true, true, 2, false, null, isReverse, false);
        Data.Level[] first = Read("edit");
        editor.GeneratorLevel("edit", 1, 5, 5, 4, 4, 4, 6, 4, 999, true, true, true, 2, false, null, isReverse, false);
        Data.Level[] levels = Read("edit");
        Assert.Equal(3, levels.Length);
        // The first two levels must be unchanged by the append, byte for byte in JSON.
        Assert.Equal(JsonWriter.Serialize(first), JsonWriter.Serialize(levels.Take(2)));
        for (int i = 0; i < levels.Length; i++)
        {
            Assert.Equal(new object[] { i, 5, 4, 4, 6, true, true, true, isReverse }, new object[] { levels[i].num, levels[i].width, levels[i].height, levels[i].blockcount, levels[i].level.Length, levels[i].isDouble, levels[i].isRotate, levels[i].isFake, levels[i].isReverse });
            AssertPieces(levels[i], Enumerable.Range(0, 20), 4, 6);
            Assert.Equal(6, levels[i].rotateIndex.Length);
            Assert.All(levels[i].rotateIndex, rotate => Assert.InRange(rotate, 0, 5));
        }
    }

    [Fact]
    public void GeneratorLevelFillsOnlyTheFreeCellsOfACustomBoard()
    {
        // Rows of this array become columns of the level: 4 arrays of 5 give width 4 and height 5,
        // and board[x][y] maps to cell y * 4 + x. So -2 at [1][1] is cell 5, which becomes the
        // hinder, and -1 at [2][3] is cell 14, which is left empty.
        int[][] board = { new[] { 0, 0, 0, 0, 0 }, new[] { 0, -2, 0, 0, 0 }, new[] { 0, 0, 0, -1, 0 }, new[] { 0, 0, 0, 0, 0 } };
        editor.GeneratorLevel("edit", 2, 0, 0, 0, 0, 5, 7, 3, 999, false, false, false, 0, true, board, true, false);
        Data.Level[] levels = Read("edit");
        Assert.Equal(2, levels.Length);
        foreach (Data.Level level in levels)
        {
            Assert.Equal(new object[] { 4, 5, true, 3 }, new object[] { level.width, level.height, level.isReverse, level.level.Length });
            Assert.Equal(new byte[] { 5 }, level.hinder);
            // With the rotation flag off, no rotateIndex is written at all.
            Assert.Null(level.rotateIndex);
            AssertPieces(level, Enumerable.Range(0, 20).Except(new[] { 5, 14 }), 5, 7);
        }
    }

    [Fact]
    public void GeneratorLevelInsertsTheBatchInReverseOrder()
    {
        Write("edit", Level(1), Level(2));
        editor.GeneratorLevel("edit", 2, 5, 5, 4, 4, 4, 6, 4, 999, false, false, false, 0, false, null, false, false, 1);
        // Reads the private generatorLevels list by reflection to learn the order in which the
        // levels were generated.
        List<Data.Level> generated = (List<Data.Level>)typeof(EditGenerator).GetField("generatorLevels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
        Data.Level[] levels = Read("edit");
        // The trailing 1 is the insert position. Both new levels, width 5, sit between the two old
        // levels, and the file's num values are renumbered from 0.
        Assert.Equal(new[] { 1, 5, 5, 2 }, levels.Select(level => level.width));
        Assert.Equal(new[] { 0, 1, 2, 3 }, levels.Select(level => level.num));
        // The file holds the batch in reverse of its generation order.
        Assert.Equal(JsonWriter.Serialize(new[] { generated[1], generated[0] }), JsonWriter.Serialize(levels.Skip(1).Take(2)));
    }

    [Fact]
    public void GeneratorLevelUpdatesALevelInPlace()
    {
        Write("edit", Level(1), Level(2), Level(3));
        // With the flag before the position set to true, level 1 is replaced rather than inserted,
        // so the count stays at 3.
        editor.GeneratorLevel("edit", 1, 5, 5, 4, 4, 4, 6, 4, 999, false, false, false, 0, false, null, false, true, 1);
        Data.Level[] levels = Read("edit");
        Assert.Equal(new[] { 1, 5, 3 }, levels.Select(level => level.width));
        Assert.Equal(new[] { 0, 1, 2 }, levels.Select(level => level.num));
        AssertPieces(levels[1], Enumerable.Range(0, 20), 4, 6);
    }

    [Theory]
    [InlineData("", 4, 4, 0, false)]
    [InlineData("edit", 5, 4, 0, false)]
    [InlineData("edit", 4, 4, -1, false)]
    [InlineData("edit", 4, 2, 0, true)]
    public void GeneratorLevelRefusesInputsAndWritesNothing(string package, int height, int blockCount, int fakeCount, bool isCustomBoard)
    {
        int[][] board = { new[] { 0, 0, 0, 0, 0 }, new[] { 0, 0, 0, 0, 0 }, new[] { 0, 0, 0, 0, 0 }, new[] { 0, 0, 0, 0, 0 } };
        editor.GeneratorLevel(package, 1, 5, 5, height, height, 4, 6, blockCount, 999, false, false, true, fakeCount, isCustomBoard, board, false, false);
        Assert.Contains(Game.Logs, line => line.StartsWith("Error: "));
        Assert.Empty(Directory.GetFiles("Assets/Data/text"));
    }

    [Fact]
    public void RandomGeneratorLevelCropsEveryLevelToConnectedPieces()
    {
        // Requests 40 random levels with pieces of 3–5 tiles.
        editor.RandomGeneratorLevel("edit", 40, 3, 5, 3, false, 0, 999, false);
        Data.Level[] levels = Read("edit");
        Assert.Equal(40, levels.Length);
        for (int i = 0; i < levels.Length; i++)
        {
            Data.Level level = levels[i];
            int[] cells = level.level.SelectMany(piece => piece.Select(cell => (int)cell)).ToArray();
            // Each level is cropped to its pieces, so the occupied cells touch column 0, the last
            // column, row 0 and the last row.
            Assert.Equal(new[] { i, 0, level.width - 1, 0, level.height - 1 }, new[] { level.num, cells.Min(cell => cell % level.width), cells.Max(cell => cell % level.width), cells.Min(cell => cell / level.width), cells.Max(cell => cell / level.width) });
            AssertPieces(level, cells.Distinct(), 3, 5);
        }
    }

    [Fact]
    public void FailedOrRepetitiveLevelsAreRetriedAndNeverSaved()
    {
        // Pieces of 2 tiles are too small to make 8 pieces cover 16 cells with the chosen limits.
        // The call must not even create the file.
        editor.GeneratorLevel("edit", 3, 4, 4, 4, 4, 2, 2, 8, 0, false, false, false, 0, false, null, false, false);
        Assert.False(File.Exists(PathOf("edit")));
        // RandomGeneratorLevel leaves a package file in place, but holding no levels.
        editor.RandomGeneratorLevel("edit", 1, 60, 60, 2, false, 0, 999, false);
        Assert.Empty(Read("edit"));
        editor.RandomGeneratorLevel("edit", 1, 2, 2, 3, false, 0, 0, false);
        Assert.Empty(Read("edit"));
    }

    [Fact]
    public void ChangeLevelAndDeleteRenumberTheLevels()
    {
        Write("edit", Level(1), Level(2), Level(3), Level(4));
        // Swaps levels 0 and 2, so widths 1,2,3,4 become 3,2,1,4.
        editor.ChangeLevel("edit", 0, 2);
        Data.Level[] levels = Read("edit");
        Assert.Equal(new[] { 3, 2, 1, 4 }, levels.Select(level => level.width));
        Assert.Equal(new[] { 0, 1, 2, 3 }, levels.Select(level => level.num));
        editor.Delete("edit", 1);
        levels = Read("edit");
        Assert.Equal(new[] { 3, 1, 4 }, levels.Select(level => level.width));
        Assert.Equal(new[] { 0, 1, 2 }, levels.Select(level => level.num));
    }

    /// <summary>
    /// A shuffle of 6 entries keeps the same order with chance 1 in 720, so up to 10 tries are
    /// allowed before the test fails.
    /// </summary>
    [Fact]
    public void ShuppleIndexReordersTheIndexOfOneLevel()
    {
        byte[] order = { 0, 1, 2, 3, 4, 5 };
        Write("edit", Level(1), new Data.Level { index = order });
        bool changed = false;
        for (int i = 0; i < 10 && !changed; i++)
        {
            editor.ShuppleIndex("edit", 1);
            Data.Level[] levels = Read("edit");
            Assert.Equal(new byte[] { 0, 1 }, levels[0].index);
            Assert.Equal(order, levels[1].index.OrderBy(item => item));
            changed = !levels[1].index.SequenceEqual(order);
        }
        Assert.True(changed);
    }

    [Fact]
    public void OverlapLogsEachPairOfEqualLevels()
    {
        // The first and third levels are identical.
        Write("edit", Level(5, new byte[] { 0, 1 }), Level(5, new byte[] { 1, 2 }), Level(5, new byte[] { 0, 1 }));
        editor.Overlap("edit");
        // Each equal pair is logged in both directions.
        Assert.Equal(new[] { "Log: 0 : 2", "Log: 2 : 0" }, Game.Logs);
    }

    [Theory]
    [InlineData(0, "Log: 2, 3, ")]
    [InlineData(1, "Log: 3, ")]
    public void PackageOverlapBlockLogsLevelsWithTooManyEqualPieces(int overlapBlockCount, string log)
    {
        byte[] piece = { 0, 1, 5 };
        // Moved is the same shape as piece, shifted one row down and one column right on width 5,
        // which adds 6 to each cell.
        byte[] moved = { 6, 7, 11 };
        Write("edit", Level(5, piece, new byte[] { 0, 5 }), Level(5, piece, moved), Level(5, piece, moved, new byte[] { 2, 3, 7 }));
        editor.PackageOverlapBlock("edit", overlapBlockCount);
        // Levels are logged by one-based number. A limit of 0 logs the second and third levels,
        // and a limit of 1 logs only the third.
        Assert.Equal(new[] { log }, Game.Logs);
    }

    [Fact]
    public void PortingGathersLevelsAndLogsAMissingPackage()
    {
        Write("edit", Level(1), Level(2), Level(3));
        // The spec is a comma list of package_level. The missing package "none" is logged and
        // skipped, and the rest are still gathered in the given order.
        editor.Porting("port", "edit_2,none_0,edit_0");
        Data.Level[] levels = Read("port");
        Assert.Equal(new[] { 3, 1 }, levels.Select(level => level.width));
        Assert.Equal(new[] { 0, 1 }, levels.Select(level => level.num));
        Assert.Contains(Game.Logs, line => line.StartsWith("Error: System.IO.FileNotFoundException"));
    }
}
