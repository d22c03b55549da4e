/*
 * Checks the board geometry of each game mode and the placement rules of CheckVaildInitPosition on
 * lists of BoardInfo cells. GameMode.gameMode is static and picks which
 * BlocksCoordinate.coordinate the code under test uses, so every test sets it before doing
 * anything else. The "Game" collection keeps these tests from running in parallel with the other
 * suites that share that state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class BoardTests
{
    /// <summary>
    /// Builds width × height cells row by row, so a cell's list position equals y * width + x. isUp
    /// alternates like a checkerboard: (0,0) is up, (1,0) is down and (0,1) is down.
    /// </summary>
    static List<BoardInfo> Cells(BlockCoordinate coordinate)
    {
        List<BoardInfo> cells = new List<BoardInfo>();
        for (int y = 0; y < coordinate.height; y++)
        {
            for (int x = 0; x < coordinate.width; x++)
            {
                cells.Add(new BoardInfo { point = new Point(x, y), isUp = (x + y) % 2 == 0 });
            }
        }
        return cells;
    }

    [Theory]
    [InlineData(GameType.TANGRAM_ORIGIN, -1f, -3.464f)]
    [InlineData(GameType.SQUARE, -2f, -4f)]
    [InlineData(GameType.HEXA, -1.5f, -2.598f)]
    public void CoordinatesMapIndexCellAndWorldBothWays(GameType mode, float worldX, float worldY)
    {
        // Mode must be set before the coordinate is fetched, because the fetched object depends on
        // it.
        GameMode.gameMode = mode;
        BlockCoordinate coordinate = BlocksCoordinate.coordinate.coordinate;
        Vector3 world = coordinate.PuzzleToWorld(new Point(1, 0));
        Assert.Equal(worldX, world.x, 3);
        Assert.Equal(worldY, world.y, 3);
        // IndexToPuzzle(7) gives (2,1) in all three modes, which means rows are 5 wide: 7 = 1 * 5
        // + 2.
        Assert.Equal(new Point(2, 1), coordinate.IndexToPuzzle(7));
        for (int index = 0; index < 25; index++)
        {
            Point point = coordinate.IndexToPuzzle(index);
            Assert.True(coordinate.Contains(point));
            Assert.Equal(index, coordinate.PuzzleToIndex(point));
            // The point is moved 0.2 left and 0.2 up from where PuzzleToWorld places the cell, so
            // WorldToPuzzle must map a nearby point, not only the exact one, back to the same
            // cell.
            Assert.Equal(point, coordinate.WorldToPuzzle(coordinate.PuzzleToWorld(point) - new Vector3(0.2f, -0.2f)));
        }
        // These are the four points just outside each edge of the 5 × 5 grid.
        Assert.All(new[] { new Point(-1, 0), new Point(5, 0), new Point(0, -1), new Point(0, 5) }, point => Assert.False(coordinate.Contains(point)));
    }

    [Fact]
    public void PieceTakesTheFirstFreeTraySpotAndGivesItBack()
    {
        GameMode.gameMode = GameType.TANGRAM_ORIGIN;
        List<BoardInfo> tray = Cells(BlocksCoordinate.coordinate.initCoordinate);
        CheckVaildInitPosition piece = new CheckVaildInitPosition();
        // The piece covers cells 0 and 1 and claims the tray with index 7.
        piece.SetData(new byte[] { 0, 1 }, 7, false);
        Point spot = piece.PixBlockPosition(tray);
        Assert.Equal(new Point(0, 0), spot);
        piece.SetInitValidPosition(tray, spot, true);
        // Claiming marks 8 cells, the piece's own two plus neighbours, which pushes the next free
        // spot out to (4,0).
        Assert.Equal(8, tray.Count(cell => cell.index == 7));
        Assert.Equal(new Point(4, 0), piece.PixBlockPosition(tray));
        piece.SetInitValidPosition(tray, spot, false);
        // Releasing sets every cell to -1, not only the eight that were claimed.
        Assert.All(tray, cell => Assert.Equal(-1, cell.index));
        tray.ForEach(cell => cell.index = 0);
        // When every cell holds index 0, no spot is found and (-100,-100) comes back.
        Assert.Equal(new Point(-100, -100), piece.PixBlockPosition(tray));
    }

    [Theory]
    [InlineData(GameType.TANGRAM_ORIGIN, false, 1)]
    [InlineData(GameType.TANGRAM_ORIGIN, true, 0)]
    [InlineData(GameType.SQUARE, false, 0)]
    public void FirstCellMustFaceThePieceOnlyInTriangleMode(GameType mode, bool isReverse, int spotX)
    {
        // In triangle mode the spot follows the tray's isUp pattern. Unreversed, the piece skips
        // (0,0), which is up, and lands on (1,0). Reversed, it takes (0,0). Square mode takes
        // (0,0) either way.
        GameMode.gameMode = mode;
        CheckVaildInitPosition piece = new CheckVaildInitPosition();
        piece.SetData(new byte[] { 1, 2 }, 0, isReverse);
        Assert.Equal(new Point(spotX, 0), piece.PixBlockPosition(Cells(BlocksCoordinate.coordinate.initCoordinate)));
    }

    [Theory]
    [InlineData(GameType.TANGRAM_ORIGIN, 5, 0, 6, 0, 0, 1, 1)]
    [InlineData(GameType.SQUARE, 10, 10, 21, 2, 2, 3, 3)]
    [InlineData(GameType.HEXA, 5, 0, 1, 1, 0, 2, 1)]
    [InlineData(GameType.HEXA, 5, 0, 1, 2, 0, 3, 0)]
    public void PieceCellsLandByTheModesWidthAndColumns(GameType mode, int width, byte first, byte second, int rootX, int rootY, int x, int y)
    {
        GameMode.gameMode = mode;
        BlockCoordinate coordinate = BlocksCoordinate.coordinate.coordinate;
        // The coordinate object is shared, so its width is put back in finally even when an
        // assertion fails.
        int oldWidth = coordinate.width;
        coordinate.width = width;
        try
        {
            CheckVaildInitPosition piece = new CheckVaildInitPosition();
            piece.SetData(new byte[] { first, second }, 0, false);
            // The board holds only the root cell and the one expected cell. Examples: with width
            // 10, cells 10 and 21 differ by 11 = 10 + 1, so the second cell is one row down and
            // one column right of (2,2). In hexa mode, stepping from index 0 to 1 drops a row from
            // column 1 but stays on row 0 from column 2.
            List<BoardInfo> board = new List<BoardInfo> { new BoardInfo { point = new Point(rootX, rootY), isUp = true }, new BoardInfo { point = new Point(x, y) } };
            Assert.True(piece.IsValidPosition(board, new Point(rootX, rootY)));
        }
        finally
        {
            coordinate.width = oldWidth;
        }
    }

    [Theory]
    [InlineData(GameType.TANGRAM_ORIGIN, false, 2, 2, ".....|#####|#####|.###.|.....")]
    [InlineData(GameType.TANGRAM_ORIGIN, false, 2, 1, ".###.|#####|#####|.....|.....")]
    [InlineData(GameType.TANGRAM_ORIGIN, true, 2, 2, ".....|.###.|#####|#####|.....")]
    [InlineData(GameType.SQUARE, false, 2, 2, ".....|.###.|.###.|.###.|.....")]
    [InlineData(GameType.HEXA, false, 2, 2, ".....|.###.|.###.|..#..|.....")]
    [InlineData(GameType.HEXA, false, 3, 2, ".....|...#.|..###|..###|.....")]
    public void ClaimingTakesTheCellAndTheModesNeighbours(GameType mode, bool isReverse, int x, int y, string claimed)
    {
        GameMode.gameMode = mode;
        // Builds the full 5 × 5 board in row-major order, matching the picture built below.
        List<BoardInfo> board = Cells(BlocksCoordinate.coordinate.coordinate);
        CheckVaildInitPosition piece = new CheckVaildInitPosition();
        piece.SetData(new byte[] { 0 }, 3, isReverse);
        // Claims from a single cell. For triangles the claimed shape flips with the cell's isUp
        // and with isReverse. (2,2) is up and its wider part lies above; (2,1) is down and its
        // shape sits one row higher.
        piece.SetInitValidPosition(board, new Point(x, y), true);
        // Draws the board as five rows joined by "|", with "#" where a cell holds index 3.
        Assert.Equal(claimed, string.Join("|", Enumerable.Range(0, 5).Select(row => new string(board.Skip(row * 5).Take(5).Select(cell => cell.index == 3 ? '#' : '.').ToArray()))));
    }
}
