/*
 * Builds puzzle levels by splitting a grid into connected blocks of random tile counts, turns each
 * filled grid into a Level record, and keeps a package of Level records stored as JSON text.
 * GeneratorLevel and RandomGeneratorLevel store their settings in fields, prepare board and
 * blockCountGroup, call SetRandomLevel to grow the blocks and IsTwoEqualsBlock to reject repeated
 * shapes, then call ConvertData and Save. Most helpers read the shared width, height, isReverse
 * and board fields instead of taking arguments, so those fields must describe the current board
 * before Copy, VacancyGroup or ConvertLevel runs. A cell links to at most three neighbours: x-1
 * and x+1, plus either y+1 or y-1, chosen by the parity of x+y and by isReverse. The other public
 * methods reorder, delete, reshuffle, compare or copy levels in a stored package.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using JsonFx.Json;
using UnityEditor;
using Data;

public class EditGenerator
{
    /// <summary>
    /// width and height give the size of the current board, which is indexed [x][y]. Copy,
    /// VacancyGroup and ConvertLevel size their loops from these fields, so both must be updated
    /// whenever board is replaced.
    /// </summary>
    private int width = 5;
    private int height = 5;

    /// <summary>
    /// Inclusive ranges from which Init draws a random board width and height.
    /// </summary>
    private int widthMin = 5;
    private int widthMax = 5;
    private int heightMin = 5;
    private int heightMax = 5;

    /// <summary>
    /// Inclusive range of tiles per block. overlapBlockCount is how many identical later copies one
    /// piece may have before IsTwoEqualsBlock reports a repeat, so the default of 999 lets almost
    /// any repetition through.
    /// </summary>
    private int minBlockTile = 4;
    private int maxBlockTile = 6;
    private int blockCount = 4, overlapBlockCount = 999;

    private string packageName;

    /// <summary>
    /// Number of cells Init marks as -1 and takes out of the fillable area; it is subtracted from
    /// width*height whenever the area is checked.
    /// </summary>
    int shapeCount;

    /// <summary>
    /// Upper limit on the number of separate empty regions the board may have after a block is
    /// placed. SetRandomLevel lowers it as blocks are accepted.
    /// </summary>
    private int vacancyPermitCount = 1;

    /// <summary>
    /// isReverse flips which parity of x+y counts as a down cell in every neighbour rule.
    /// </summary>
    bool isReverse, isUpdate, isDouble, isRotate, isFake, isCustomBoard;
    /// <summary>
    /// totalBoardCount is the number of fillable cells, and the exact sum that InitBlockCountGroup
    /// makes the block sizes add up to.
    /// </summary>
    int fakeCount, totalBoardCount;

    /// <summary>
    /// Cell codes used across the class: 0 is empty, -1 is removed by Init, -2 is read by
    /// ConvertHinder, and k+1 marks a cell of block k. copyBoard is the scratch board for the block
    /// being placed, and it is the board GetNeighborPoints inspects.
    /// </summary>
    private int[][] customBoard;
    private int[][] board;
    private int[][] copyBoard;
    /// <summary>
    /// Tile count of each block to place, in placement order.
    /// </summary>
    private List<int> blockCountGroup = new List<int>();
    /// <summary>
    /// Reused result of VacancyGroup; each call replaces it.
    /// </summary>
    private List<List<Point>> vacancyGroup = new List<List<Point>>();
    /// <summary>
    /// Levels produced by the current generation call, which Save writes out.
    /// </summary>
    private List<Level> generatorLevels = new List<Level>();

    public EditGenerator()
    {
    }

    /// <summary>
    /// Generates _levelCount levels on either random-sized boards or the custom board, then writes
    /// them to the package through Save, where index and _isUpdate choose their position. Settings
    /// go into fields first because the helpers read them from there.
    /// </summary>
    public void GeneratorLevel(string _packageName, int _levelCount, int _widthMin, int _widthMax, int _heightMin, int _heightMax, int _minBlockTile, int _maxBlockTile, int _blockCount, int _overlapBlockCount, bool _isDouble, bool _isRotate, bool _isFake, int _fakeCount, bool _isCustomBoard, int[][] _customBoard, bool _isReverse, bool _isUpdate, int index = -1)
    {
        generatorLevels.Clear();
        packageName = _packageName;

        widthMin = _widthMin;
        widthMax = _widthMax;
        heightMin = _heightMin;
        heightMax = _heightMax;
        minBlockTile = _minBlockTile;
        maxBlockTile = _maxBlockTile;
        blockCount = _blockCount;
        isReverse = _isReverse;
        isUpdate = _isUpdate;
        overlapBlockCount = _overlapBlockCount;
        isDouble = _isDouble;
        isRotate = _isRotate;
        isFake = _isFake;
        fakeCount = _fakeCount;
        customBoard = _customBoard;
        isCustomBoard = _isCustomBoard;

        // These checks run after every setting has been stored, so an early return still leaves
        // the fields changed.
        if (isFake && fakeCount < 0)
        {
            Debug.LogError("fakeCount 0");
            return;
        }
        if (string.IsNullOrEmpty(packageName))
        {
            Debug.LogError("Fill PackageName");
            return;
        }

        if (!isCustomBoard)
        {
            // Rejects settings whose blocks could not exactly cover any board in the range. The
            // most tiles the blocks can hold must reach the smallest area, and the fewest must fit
            // the largest. Example: 4 blocks of 4 to 6 tiles cover 16 to 24 cells, so a fixed 5x5
            // board of 25 cells is rejected.
            if (maxBlockTile * blockCount < (_widthMin * _heightMin) - shapeCount || minBlockTile * blockCount > (_widthMax * _heightMax) - shapeCount)
            {
                Debug.LogError("Not Invalide");
                return;
            }
        }

        if (isCustomBoard)
        {
            blockCountGroup.Clear();
            // customBoard is indexed [x][y], so the outer length is the width and the first
            // column's length is the height. The loops read that many cells from every column.
            width = customBoard.GetLength(0);
            height = customBoard[0].Length;
            // Only cells equal to 0 are fillable; any other value stays fixed. Example: a 5x5
            // board with one nonzero cell gives 24, which 4 blocks of 4 to 6 tiles can exactly
            // cover.
            totalBoardCount = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (customBoard[i][j] == 0)
                    {
                        totalBoardCount++;
                    }
                }
            }
            // The custom area must be covered exactly, so its fillable count must lie between the
            // fewest and the most tiles the blocks can hold.
            if (maxBlockTile * blockCount < totalBoardCount || minBlockTile * blockCount > totalBoardCount)
            {
                Debug.LogError("Not Invalide");
                return;
            }
        }

        // fail counts every rejected attempt over the whole run, not per level, and is never
        // reset.
        int fail = 0, success = 0;

        for (int i = 0; i < _levelCount; i++)
        {
            bool isSucceeded = false;
            if (isCustomBoard)
            {
                if (!CustomInit())
                {
                    // A failed Init/CustomInit skips the slot without retrying or counting as a
                    // failure, so fewer levels than requested can be produced.
                    continue;
                }
            }
            else
            {
                if (!Init())
                {
                    continue;
                }
            }

            // The board's starting number of empty regions becomes the limit, so placing blocks
            // may not split the empty space into more regions than it began with. A custom board
            // with walls may start with several regions.
            vacancyPermitCount = VacancyGroup(board).Count;
            // Block sizes are drawn here because they must sum to totalBoardCount, which Init sets
            // again for each random board.
            InitBlockCountGroup();
            // A level counts only if every block could be grown and no piece repeats more than
            // overlapBlockCount times.
            isSucceeded = SetRandomLevel(false) && !IsTwoEqualsBlock();

            if (isSucceeded)
            {
                success++;
                generatorLevels.Add(ConvertData());
            }
            else
            {
                fail++;
                // i-- keeps the same slot, so the loop ends when _levelCount levels have succeeded
                // or after more than 100 failures, whichever comes first.
                i--;
                if (fail > 100)
                {
                    break;
                }
            }
        }
        Debug.Log("try : " + _levelCount + "  success : " + success);

        // The package file is rewritten only when at least one level was produced.
        if (success > 0)
        {
            Save(index);
        }
    }

    /// <summary>
    /// Generates levels without a fixed board. Blocks are grown next to each other on the maximum
    /// board from BlocksCoordinate, and the result is cropped to the blocks' bounding box. Block
    /// sizes are drawn independently, so the tile total varies between levels; double and rotate
    /// are always turned off.
    /// </summary>
    public void RandomGeneratorLevel(string _packageName, int _levelCount, int _minBlockTile, int _maxBlockTile, int _blockCount,bool _isFake,int _fakeCount, int _overlapBlockCount, bool _isUpdate, int index = -1)
    {
        generatorLevels.Clear();

        packageName = _packageName;
        minBlockTile = _minBlockTile;
        maxBlockTile = _maxBlockTile;
        isDouble = false;
        isRotate = false;
        isFake = _isFake;
        fakeCount = _fakeCount;
        blockCount = _blockCount;
        isUpdate = _isUpdate;
        overlapBlockCount = _overlapBlockCount;
        
        if (string.IsNullOrEmpty(packageName))
        {
            Debug.LogError("Fill PackageName");
            return;
        }

        if (isFake && fakeCount < 0)
        {
            Debug.LogError("fakeCount 0");
            return;
        }

        int fail = 0;
        for (int i = 0; i < _levelCount; i++)
        {
            // isReverse is cleared so that growth on the large board uses the default parity; it
            // is set again after cropping.
            isReverse = false;
            // InitMaxBoard also clears blockCountGroup, so the sizes added below are the only ones
            // for this attempt.
            InitMaxBoard();
            for (int j = 0; j < blockCount; j++)
            {
                int value = Random.Range(minBlockTile, maxBlockTile + 1);
                blockCountGroup.Add(value);
            }

            // A single empty region must remain at every step, so the blocks never enclose a hole
            // on the large board.
            vacancyPermitCount = 1;
            if (!SetRandomLevel(true) || IsTwoEqualsBlock())
            {
                // As in GeneratorLevel, a failed attempt retries the same slot, up to 100 failures
                // in all.
                fail++;
                i--;
                if (fail > 100)
                {
                    break;
                }
                continue;
            }
            // board is copied before it is replaced by the cropped array, and the copy is read
            // back when the cropped board is filled.
            copyBoard = Copy(board);

            // Finds the bounding box of all occupied cells, from x1 to x2 and from y1 to y2
            // inclusive.
            int x1 = 9999, x2 = -9999, y1 = 9999, y2 = -9999;
            for (int k = 0; k < BlocksCoordinate.coordinate.defaultCoordinate.width; k++)
            {
                for (int l = 0; l < BlocksCoordinate.coordinate.defaultCoordinate.height; l++)
                {
                    if (board[k][l] != 0)
                    {
                        if (x1 > k)
                        {
                            x1 = k;
                        }
                        if (x2 < k)
                        {
                            x2 = k;
                        }
                        if (y1 > l)
                        {
                            y1 = l;
                        }
                        if (y2 < l)
                        {
                            y2 = l;
                        }
                    }
                }
            }
            width = x2 - x1 + 1;
            height = y2 - y1 + 1;

            // Cropping shifts every cell by (x1, y1), which changes the parity of x+y when x1+y1
            // is odd; setting isReverse keeps each cell's up or down orientation. Example: a cell
            // at (3,0) has an odd sum and is not a down cell. Cropped to (0,0), its sum is even,
            // and isReverse=true keeps it not down.
            isReverse = (x1 + y1) % 2 != 0;

            // width and height now hold the cropped size, so the new board and ConvertData use
            // that size.
            board = new int[width][];
            for (int k = 0; k < width; k++)
            {
                board[k] = new int[height];
                for (int l = 0; l < height; l++)
                {
                    board[k][l] = 0;
                }
            }

            for (int j = 0; j < BlocksCoordinate.coordinate.defaultCoordinate.width; j++)
            {
                for (int k = 0; k < BlocksCoordinate.coordinate.defaultCoordinate.height; k++)
                {
                    if (copyBoard[j][k] != 0)
                    {
                        board[j - x1][k - y1] = copyBoard[j][k];
                    }
                }
            }
            generatorLevels.Add(ConvertData());
        }
        Save(index);
    }

    /// <summary>
    /// Places the blocks of blockCountGroup one at a time on board, labelling block i with i+1.
    /// Each block starts from a seed cell and grows one tile at a time into an empty neighbour of
    /// one of its own cells, so every block stays connected. A placement is kept only if it leaves
    /// no more empty regions than vacancyPermitCount; otherwise it is thrown away and drawn again.
    /// Returns false when a block cannot reach its size, or after more than 100 rejected placements
    /// in one call.
    /// </summary>
    private bool SetRandomLevel(bool isRandomGeneration)
    {
        bool isFirst = true;
        int fail = 0;
        for (int i = 0; i < blockCountGroup.Count; i++)
        {
            // Each attempt starts from a fresh copy of the accepted board, so a rejected attempt
            // leaves no tiles behind.
            copyBoard = Copy(board);
            Point p = new Point();
            // The first block seeds on any empty cell.
            if (isFirst)
            {
                List<Point> points = new List<Point>();
                for (int j = 0; j < copyBoard.GetLength(0); j++)
                {
                    for (int k = 0; k < copyBoard[j].Length; k++)
                    {
                        if (copyBoard[j][k] == 0)
                        {
                            points.Add(new Point(j, k));
                        }
                    }
                }
                p = points[Random.Range(0, points.Count)];
            }
            else
            {
                // In random generation, later blocks seed on an empty neighbour of an already
                // filled cell, which keeps all blocks in one cluster. Otherwise they seed on any
                // empty cell.
                if (isRandomGeneration)
                {
                    List<Point> points = new List<Point>();
                    for (int j = 0; j < copyBoard.GetLength(0); j++)
                    {
                        for (int k = 0; k < copyBoard[j].Length; k++)
                        {
                            if (copyBoard[j][k] > 0)
                            {
                                points.Add(new Point(j, k));
                            }
                        }
                    }
                    // ShuffleList empties the list it is given, so its result is assigned back.
                    points = ShuffleList(points);

                    for (int j = 0; j < points.Count; j++)
                    {
                        List<Point> neighbors = GetNeighborPoints(points[j]);
                        if (neighbors.Count > 0)
                        {
                            p = neighbors[Random.Range(0, neighbors.Count)];
                            break;
                        }
                    }
                }
                else
                {
                    List<Point> points = new List<Point>();
                    for (int j = 0; j < copyBoard.GetLength(0); j++)
                    {
                        for (int k = 0; k < copyBoard[j].Length; k++)
                        {
                            if (copyBoard[j][k] == 0)
                            {
                                points.Add(new Point(j, k));
                            }
                        }
                    }
                    p = points[Random.Range(0, points.Count)];
                }
            }

            for (int j = 0; j < blockCountGroup[i]; j++)
            {
                if (j == 0)
                {
                    copyBoard[p.x][p.y] = i + 1;
                }
                else
                {
                    // Collects every tile of this block so far, then grows from a random one that
                    // still has an empty neighbour.
                    List<Point> selectBlock = new List<Point>();

                    for (int k = 0; k < copyBoard.GetLength(0); k++)
                    {
                        for (int l = 0; l < copyBoard[k].Length; l++)
                        {
                            if (copyBoard[k][l] == i + 1)
                            {
                                selectBlock.Add(new Point(k, l));
                            }
                        }
                    }

                    bool isFind = false;
                    selectBlock = ShuffleList(selectBlock);
                    for (int a = 0; a < selectBlock.Count; a++)
                    {
                        List<Point> neighbors = GetNeighborPoints(selectBlock[a]);
                        if (neighbors.Count > 0)
                        {
                            Point select = neighbors[Random.Range(0, neighbors.Count)];
                            copyBoard[select.x][select.y] = i + 1;
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        return false;
                    }
                }
            }

            // Example: on a 5x5 board with one empty region, a block that walls off a corner
            // leaves two regions. That exceeds the limit of 1, so the block is drawn again.
            if (VacancyGroup(copyBoard).Count > vacancyPermitCount)
            {
                i--;
                fail++;
            }
            else
            {
                // Accepting a block sets the limit to the new region count, which can only keep it
                // the same or lower it, so later blocks cannot split the space any further.
                board = Copy(copyBoard);
                vacancyPermitCount = VacancyGroup(copyBoard).Count;
                isFirst = false;
            }
            // fail is not reset between blocks, so all blocks of the level share the 100
            // rejections.
            if (fail > 100)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the empty neighbours of a cell on copyBoard, not on board. A non-down cell links to
    /// y+1 and a down cell to y-1, and every cell links to x-1 and x+1. Example with isReverse
    /// false: (1,1) has an even sum, so it is a down cell and can return (1,0), (2,1) and (0,1).
    /// </summary>
    private List<Point> GetNeighborPoints(Point point)
    {
        List<Point> neighbors = new List<Point>();
        bool down = false;
        if (!isReverse)
        {
            down = (point.x + point.y) % 2 == 0;
        }
        else
        {
            down = (point.x + point.y) % 2 != 0;
        }

        if (!down && point.y + 1 < copyBoard[point.x].Length)
        {
            if (copyBoard[point.x][point.y + 1] == 0)
            {
                neighbors.Add(new Point(point.x, point.y + 1));
            }
        }

        if (down && point.y - 1 >= 0)
        {
            if (copyBoard[point.x][point.y - 1] == 0)
            {
                neighbors.Add(new Point(point.x, point.y - 1));
            }
        }

        if (point.x + 1 < copyBoard.GetLength(0))
        {
            if (copyBoard[point.x + 1][point.y] == 0)
            {
                neighbors.Add(new Point(point.x + 1, point.y));
            }
        }

        if (point.x - 1 >= 0)
        {
            if (copyBoard[point.x - 1][point.y] == 0)
            {
                neighbors.Add(new Point(point.x - 1, point.y));
            }
        }
        return neighbors;
    }

    /// <summary>
    /// Copies customBoard into a new board, so generation writes only into the copy. Block sizes
    /// are cleared here and drawn afterwards by InitBlockCountGroup.
    /// </summary>
    private bool CustomInit()
    {
        blockCountGroup.Clear();

        if (maxBlockTile * blockCount < totalBoardCount || minBlockTile * blockCount > totalBoardCount)
        {
            return false;
        }

        board = new int[width][];
        for (int i = 0; i < width; i++)
        {
            board[i] = new int[height];
            for (int j = 0; j < height; j++)
            {
                board[i][j] = customBoard[i][j];
            }
        }
        return true;
    }

    /// <summary>
    /// Draws a random board size and sets totalBoardCount to its fillable cells. Returns false when
    /// the blocks cannot exactly cover that area, so the caller skips the slot. Otherwise it builds
    /// an empty board and marks shapeCount random cells as -1.
    /// </summary>
    private bool Init()
    {
        blockCountGroup.Clear();

        width = Random.Range(widthMin, widthMax + 1);
        height = Random.Range(heightMin, heightMax + 1);

        totalBoardCount = width * height - shapeCount;

        if (maxBlockTile * blockCount < totalBoardCount || minBlockTile * blockCount > totalBoardCount)
        {
            return false;
        }

        board = new int[width][];
        for (int i = 0; i < width; i++)
        {
            board[i] = new int[height];
            for (int j = 0; j < height; j++)
            {
                board[i][j] = 0;
            }
        }

        for (int i = 0; i < shapeCount; i++)
        {
            int x = UnityEngine.Random.Range(0, width);
            int y = UnityEngine.Random.Range(0, height);
            if (board[x][y] == 0)
            {
                board[x][y] = -1;
            }
            else
            {
                // A cell that is already marked is drawn again, so the loop runs until shapeCount
                // distinct cells are marked.
                i--;
            }
        }
        return true;
    }

    /// <summary>
    /// Sets width and height to the maximum board size from BlocksCoordinate and builds an empty
    /// board of that size; it always returns true.
    /// </summary>
    private bool InitMaxBoard()
    {
        blockCountGroup.Clear();

        width = BlocksCoordinate.coordinate.defaultCoordinate.width;
        height = BlocksCoordinate.coordinate.defaultCoordinate.height;

        board = new int[width][];
        for (int i = 0; i < width; i++)
        {
            board[i] = new int[height];
            for (int j = 0; j < height; j++)
            {
                board[i][j] = 0;
            }
        }
        return true;
    }

    /// <summary>
    /// Draws blockCount sizes in minBlockTile..maxBlockTile whose sum is exactly totalBoardCount,
    /// then shuffles their order.
    /// </summary>
    private void InitBlockCountGroup()
    {
        blockCountGroup.Clear();
        int value = 0;
        for (int i = 0; i < blockCount; i++)
        {
            int rand = UnityEngine.Random.Range(minBlockTile, maxBlockTile + 1);
            blockCountGroup.Add(rand);
            value += rand;
        }
        int count = 0;

        // Visits the blocks in turn and redraws one size at a time, only toward the target. Too
        // many tiles draws a size between minBlockTile and the current one; too few draws between
        // the current one and maxBlockTile. Example: with target 24 and sizes 6,6,6,5, the three
        // 6s can only redraw 6, and the loop ends once the 5 becomes 6. It ends only if the target
        // lies within the range that Init and CustomInit check first.
        while (true)
        {
            int index = count % blockCount;

            if (value > totalBoardCount)
            {
                value -= blockCountGroup[index];
                int rand = UnityEngine.Random.Range(minBlockTile, blockCountGroup[index] + 1);
                blockCountGroup[index] = rand;
                value += rand;
            }
            else if (value < totalBoardCount)
            {
                value -= blockCountGroup[index];
                int rand = UnityEngine.Random.Range(blockCountGroup[index], maxBlockTile + 1);
                blockCountGroup[index] = rand;
                value += rand;
            }
            else
            {
                break;
            }
            count++;
        }

        blockCountGroup = ShuffleList(blockCountGroup);
    }

    /// <summary>
    /// Reports whether some piece has more than overlapBlockCount identical copies later in the
    /// list. With no argument it converts the current board, fake pieces included; otherwise it
    /// checks the pieces of the level it is given. It works on a copy because normalising
    /// overwrites the values.
    /// </summary>
    private bool IsTwoEqualsBlock(byte[][] _board = null)
    {
        byte[][] source;
        if (_board == null)
        {
            source = Copy(ConvertLevel());
        }
        else
        {
            source = Copy(_board);
        }

        // Subtracting each piece's first index shifts the piece to start at 0, so the same shape
        // in two places compares equal. ConvertLevel writes indices in ascending order, so the
        // first one is the smallest. Example with width 5: cells 6,7,11 and 13,14,18 both become
        // 0,1,5.
        for (int i = 0; i < source.GetLength(0); i++)
        {
            byte x = source[i][0];
            for (int j = 0; j < source[i].Length; j++)
            {
                source[i][j] -= x;
            }
        }

        // count restarts for each piece and counts only equal pieces after it. Example: with
        // overlapBlockCount 0, any two equal pieces return true; with 1, a shape must appear three
        // times.
        for (int i = 0; i < source.Length; i++)
        {
            int count = 0;
            for (int j = i + 1; j < source.Length; j++)
            {
                if (isSameArray(source[i], source[j]))
                {
                    count++;
                }
                if (count > overlapBlockCount)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reverses the x + y*width encoding used for pieces and hinders, using the current width.
    /// Example: width 5 and index 12 give (2, 2).
    /// </summary>
    public Point IndexToPuzzle(int index)
    {
        Point p = new Point();
        p.x = index % width;
        p.y = index / width;
        return p;
    }

    /// <summary>
    /// The arrays match only when they have the same length and the same values in the same order.
    /// </summary>
    bool isSameArray(byte[] array1, byte[] array2)
    {
        if (array1.Length != array2.Length)
        {
            return false;
        }
        for (int j = 0; j < array1.Length; j++)
        {
            if (array1[j] != array2[j])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Splits the empty (0) cells of the given board into connected regions, using the same
    /// three-neighbour rule as GetNeighborPoints. It takes its size from width and height, not from
    /// the array.
    /// </summary>
    private List<List<Point>> VacancyGroup(int[][] _copyBoard)
    {
        // visited starts true for every empty cell and is cleared when the cell joins a region, so
        // true means not yet claimed; nonzero cells are never entered.
        bool[][] visited = new bool[width][];
        for (int i = 0; i < width; i++)
        {
            visited[i] = new bool[height];
            for (int j = 0; j < height; j++)
            {
                visited[i][j] = _copyBoard[i][j] == 0;
            }
        }

        vacancyGroup.Clear();
        vacancyGroup = new List<List<Point>>();


        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (visited[x][y])
                {
                    List<Point> temp = new List<Point>();
                    temp.Add(new Point(x, y));

                    visited[x][y] = false;

                    // temp is both the region and the queue: the loop reads cells while new ones
                    // are appended, and stops once no unclaimed neighbour remains.
                    for (int i = 0; i < temp.Count; i++)
                    {
                        bool down = false;
                        if (!isReverse)
                        {
                            // For non-negative coordinates, x%2 == y%2 is the same test as (x+y)%2
                            // == 0 in GetNeighborPoints.
                            down = (temp[i].x % 2 == temp[i].y % 2);
                        }
                        else
                        {
                            down = (temp[i].x % 2 != temp[i].y % 2);
                        }

                        if (temp[i].y + 1 < height)
                        {
                            if (!down)
                            {
                                if (visited[temp[i].x][temp[i].y + 1])
                                {
                                    visited[temp[i].x][temp[i].y + 1] = false;
                                    temp.Add(new Point(temp[i].x, temp[i].y + 1));
                                }
                            }
                        }

                        if (temp[i].y - 1 >= 0)
                        {
                            if (down)
                            {
                                if (visited[temp[i].x][temp[i].y - 1])
                                {
                                    visited[temp[i].x][temp[i].y - 1] = false;
                                    temp.Add(new Point(temp[i].x, temp[i].y - 1));
                                }
                            }
                        }

                        if (temp[i].x - 1 >= 0)
                        {
                            if (visited[temp[i].x - 1][temp[i].y])
                            {
                                visited[temp[i].x - 1][temp[i].y] = false;
                                temp.Add(new Point(temp[i].x - 1, temp[i].y));
                            }
                        }

                        if (temp[i].x + 1 < width)
                        {
                            if (visited[temp[i].x + 1][temp[i].y])
                            {
                                visited[temp[i].x + 1][temp[i].y] = false;
                                temp.Add(new Point(temp[i].x + 1, temp[i].y));
                            }
                        }
                    }
                    vacancyGroup.Add(temp);
                }
            }
        }
        return vacancyGroup;
    }

    /// <summary>
    /// Makes a deep copy sized by width and height rather than by the source array, so it copies
    /// only the current board's area.
    /// </summary>
    int[][] Copy(int[][] _copyBoard)
    {
        int[][] result = new int[width][];

        for (int i = 0; i < width; i++)
        {
            result[i] = new int[height];
            for (int j = 0; j < height; j++)
            {
                result[i][j] = _copyBoard[i][j];
            }
        }
        return result;
    }

    /// <summary>
    /// Makes a deep copy of a jagged byte array, keeping each row's own length.
    /// </summary>
    byte[][] Copy(byte[][] _copyBoard)
    {
        byte[][] result = new byte[_copyBoard.GetLength(0)][];

        for (int i = 0; i < result.GetLength(0); i++)
        {
            result[i] = new byte[_copyBoard[i].Length];
            for (int j = 0; j < result[i].Length; j++)
            {
                result[i][j] = _copyBoard[i][j];
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the items in random order by moving one random element at a time into the result.
    /// The list passed in is left empty, so callers must use the returned list.
    /// </summary>
    private List<T> ShuffleList<T>(List<T> shuffleTarget)
    {
        List<T> ret = new List<T>();
        while (shuffleTarget.Count > 0)
        {
            int index = Random.Range(0, shuffleTarget.Count);
            ret.Add(shuffleTarget[index]);
            shuffleTarget.RemoveAt(index);
        }
        return ret;
    }

    /// <summary>
    /// Logs the block sizes, then the board with the highest y row first, so y grows upward in the
    /// output.
    /// </summary>
    void PrintBoard(int[][] _board=null)
    {
        if (_board == null)
        {
            _board = board;
        }

        string log = string.Empty;

        for(int i = 0; i < blockCountGroup.Count; i++)
        {
            log += blockCountGroup[i] + " : ";
        }

        for (int y = height - 1; y >= 0; y--)
        {
            log += "\n";
            for (int x = 0; x < width; x++)
            {
                log += _board[x][y] + " ";
            }
        }

        Debug.Log(log);
    }

    /// <summary>
    /// Loads the package's levels; a missing file gives an empty list.
    /// </summary>
    private List<Level> GetLevels()
    {
        string content = null;
        try
        {
            content = JsonFileSystem.Read(packageName + "_package");

            Level[] levels = JsonReader.Deserialize<Level[]>(content);

            return levels.ToList<Level>();
        }
        catch (FileNotFoundException ex)
        {
            Debug.Log(ex);
            return new List<Level>();
        }
    }
    /// <summary>
    /// Swaps the levels at index1 and index2 by rebuilding the list, sets each level's num to its
    /// position, and rewrites the package file. Equal indices leave the order unchanged.
    /// </summary>
    public void ChangeLevel(string _packageName, int index1, int index2)
    {
        packageName = _packageName;
        List<Level> result = new List<Level>();
        List<Level> levels = GetLevels();
        for (int i = 0; i < levels.Count; i++)
        {
            if (i == index1)
            {
                result.Add(levels[index2]);
            }
            else if (i == index2)
            {
                result.Add(levels[index1]);
            }
            else
            {
                result.Add(levels[i]);
            }
        }
        for (int i = 0; i < result.Count; i++)
        {
            result[i].num = i;
        }

        File.WriteAllText("Assets/Data/text/" + packageName + "_package.txt", JsonWriter.Serialize(result));
    }

    /// <summary>
    /// Drops the level at index, renumbers num to close the gap, and rewrites the file; an index
    /// outside the list removes nothing.
    /// </summary>
    public void Delete(string _packageName, int index)
    {
        packageName = _packageName;
        List<Level> levels = GetLevels();
        List<Level> result = new List<Level>();
        for (int i = 0; i < levels.Count; i++)
        {
            if (i == index)
            {
                continue;
            }
            else
            {
                result.Add(levels[i]);
            }
        }
        for (int i = 0; i < result.Count; i++)
        {
            result[i].num = i;
        }

        File.WriteAllText("Assets/Data/text/" + packageName + "_package.txt", JsonWriter.Serialize(result));
    }

    /// <summary>
    /// Reshuffles the stored piece order of one level. Rotations are drawn again only when the
    /// isRotate field is true. That field is set only by the last GeneratorLevel or
    /// RandomGeneratorLevel call on this instance, not by the level's own flag.
    /// </summary>
    public void ShuppleIndex(string _packageName,int index)
    {
        packageName = _packageName;
        List<Level> levels = GetLevels();

        List<byte> _indexes = new List<byte>();
        for (int i = 0; i < levels[index].index.Length; i++)
        {
            _indexes.Add(levels[index].index[i]);
        }
        levels[index].index = ShuffleList(_indexes).ToArray();

        if (isRotate)
        {
            List<byte> _rotateIndexes = new List<byte>();
            for (int i = 0; i < levels[index].level.Length; i++)
            {
                _rotateIndexes.Add((byte)UnityEngine.Random.Range(0,6));
            }
            levels[index].rotateIndex = _rotateIndexes.ToArray();
        }

        File.WriteAllText("Assets/Data/text/" + packageName + "_package.txt", JsonWriter.Serialize(levels));
    }

    /// <summary>
    /// Merges generatorLevels into the stored package and rewrites it. With isUpdate, levels index,
    /// index+1 and onward are overwritten and must already exist. With index -1 the new levels are
    /// appended; otherwise each one is inserted at index, so they end up in reverse order. Example:
    /// inserting A then B at 2 leaves B at 2 and A at 3.
    /// </summary>
    private void Save(int index)
    {
        List<Level> levels = GetLevels();

        if (isUpdate)
        {
            for (int i = 0; i < generatorLevels.Count; i++)
            {
                levels[index + i] = generatorLevels[i];
            }
        }
        else if (index == -1)
        {
            for (int i = 0; i < generatorLevels.Count; i++)
            {
                levels.Add(generatorLevels[i]);
            }
        }
        else
        {
            for (int i = 0; i < generatorLevels.Count; i++)
            {
                levels.Insert(index, generatorLevels[i]);
            }
        }
        // num is rewritten for every level so that it equals the level's position after the merge.
        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].num = i;
        }

        File.WriteAllText("Assets/Data/text/" + packageName + "_package.txt", JsonWriter.Serialize(levels));
    }

    /// <summary>
    /// Logs every pair of levels whose pieces are identical. All ordered pairs are tested, so a
    /// matching pair is logged as both i : j and j : i.
    /// </summary>
    public void Overlap(string _packageName)
    {
        packageName = _packageName;

        List<Level> levels = GetLevels();
        List<Level> levels2 = GetLevels();

        for (int i = 0; i < levels.Count; i++)
        {
            for (int j = 0; j < levels2.Count; j++)
            {
                if (i == j)
                {
                    continue;
                }

                if (isSame(levels[i].level, levels2[j].level))
                {
                    Debug.Log(i + " : " + j);
                }
            }
        }
    }

    /// <summary>
    /// Levels match only when they have the same number of pieces and each piece equals the piece
    /// at the same position, value by value. Pieces are not normalised or reordered here.
    /// </summary>
    bool isSame(byte[][] level1, byte[][] level2)
    {
        if (level1.GetLength(0) == level2.GetLength(0))
        {
            for (int i = 0; i < level1.GetLength(0); i++)
            {
                if (!level1[i].SequenceEqual(level2[i]))
                {
                    return false;
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Logs the 1-based numbers of stored levels in which some piece repeats more than
    /// _overlapBlockCount times, as IsTwoEqualsBlock judges it. This call changes the
    /// overlapBlockCount and width fields.
    /// </summary>
    public void PackageOverlapBlock(string _packageName, int _overlapBlockCount)
    {
        packageName = _packageName;
        overlapBlockCount = _overlapBlockCount;
        List<Level> levels = GetLevels();

        string log = string.Empty;

        for (int i = 0; i < levels.Count; i++)
        {
            width = levels[i].width;
            if (IsTwoEqualsBlock(levels[i].level))
            {
                log += (i + 1) + ", ";
            }
        }

        Debug.Log(log);
    }

    /// <summary>
    /// Builds a package from levels picked out of other packages. _porting is a comma-separated
    /// list, and each entry splits on '_' into a package name and a level position. The picked
    /// levels keep the list order, are renumbered from 0, and overwrite the _packageName file. An
    /// entry whose package file is missing is logged and skipped.
    /// </summary>
    public void Porting(string _packageName, string _porting)
    {
        string[] ports = _porting.Split(',');
        List<Level> levels = new List<Level>();
        for (int j = 0; j < ports.Length; j++)
        {
            string content = null;
            try
            {
                string[] parse = ports[j].Split('_');
                content = JsonFileSystem.Read(parse[0] + "_package");

                Level[] level = JsonReader.Deserialize<Level[]>(content);

                levels.Add(level[System.Convert.ToInt32(parse[1])]);
            }
            catch (FileNotFoundException ex)
            {
                Debug.LogError(ex);
            }
        }

        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].num = i;
        }

        File.WriteAllText("Assets/Data/text/" + _packageName + "_package.txt", JsonWriter.Serialize(levels));
    }

    /// <summary>
    /// Packs the current board and settings into a Level. level holds one byte array per piece,
    /// real blocks first and then any fakes. index is a shuffled order of all pieces, and
    /// rotateIndex, only when isRotate is set, gives each piece a random value from 0 to 5.
    /// blockcount counts real blocks only.
    /// </summary>
    private Level ConvertData()
    {
        Level result = new Level();
        result.level = ConvertLevel();
        result.hinder = ConvertHinder();
        result.width = width;
        result.height = height;
        result.isDouble = isDouble;
        result.isRotate = isRotate;
        result.isFake = isFake;
        result.blockcount = blockCount;
        result.isReverse = isReverse;
        List<byte> _indexes = new List<byte>();
        for (int i = 0; i < result.level.Length; i++)
        {
            _indexes.Add((byte)i);
        }
        result.index = ShuffleList(_indexes).ToArray();

        if (isRotate)
        {
            List<byte> _rotateIndexes = new List<byte>();
            for (int i = 0; i < result.level.Length; i++)
            {
                _rotateIndexes.Add((byte)UnityEngine.Random.Range(0, 6));
            }
            result.rotateIndex = _rotateIndexes.ToArray();
        }

        return result;
    }

    /// <summary>
    /// Encodes each -2 cell as x + y*width, scanning row by row so the indices ascend.
    /// </summary>
    private byte[] ConvertHinder()
    {
        List<Point> _hinders = new List<Point>();

        for (int i = 0; i < height; i++)
        {
            for (int j = 0; j < width; j++)
            {
                if (board[j][i] == -2)
                {
                    _hinders.Add(new Point(j, i));
                }
            }
        }

        byte[] hinders = new byte[_hinders.Count];
        for (int i = 0; i < _hinders.Count; i++)
        {
            hinders[i] = (byte)(_hinders[i].x + (_hinders[i].y * width));
        }

        return hinders;
    }

    /// <summary>
    /// Encodes block k as the cells labelled k+1, each stored as x + y*width in row-major order, so
    /// a piece's indices ascend; IsTwoEqualsBlock relies on that when it subtracts the first index.
    /// With isFake, fakeCount extra pieces from MakeFakeBlock follow the real ones.
    /// </summary>
    private byte[][] ConvertLevel()
    {
        byte[][] pieces = new byte[blockCount][];
        if (isFake)
        {
            pieces = new byte[blockCount + fakeCount][];
        }

        for (int k = 0; k < blockCount; k++)
        {
            List<Point> source = new List<Point>();
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    if (board[j][i] == k + 1)
                    {
                        source.Add(new Point(j, i));
                    }
                }
            }
            pieces[k] = new byte[source.Count];
            for (int j = 0; j < source.Count; j++)
            {
                pieces[k][j] = (byte)(source[j].x + source[j].y * width);
            }
        }

        if (isFake)
        {
            for (int k = blockCount; k < blockCount + fakeCount; k++)
            {
                // Each fake shape is made on an empty grid of the board's size, apart from the
                // real blocks, so it may cover the same cells as they do.
                int[][] fake = MakeFakeBlock();
                List<Point> source = new List<Point>();
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        if (fake[j][i] == 1)
                        {
                            source.Add(new Point(j, i));
                        }
                    }
                }
                pieces[k] = new byte[source.Count];
                for (int j = 0; j < source.Count; j++)
                {
                    pieces[k][j] = (byte)(source[j].x + source[j].y * width);
                }
            }
        }
        return pieces;
    }

    /// <summary>
    /// Growth directions for MakeFakeBlock: U is y+1, D is y-1, L is x-1 and R is x+1.
    /// </summary>
    private enum Direction
    {
        U,D,L,R
    }

    /// <summary>
    /// Grows a connected shape of a random size in minBlockTile..maxBlockTile on a fresh width by
    /// height grid, marking its cells 1. Each step picks a random frontier cell and tries the four
    /// directions in random order, under the same up/down rule as GetNeighborPoints. It adds the
    /// first free cell it finds.
    /// </summary>
    private int[][] MakeFakeBlock()
    {
        int _blockTile = UnityEngine.Random.Range(minBlockTile, maxBlockTile+1);
        int[][] finalBoard = new int[width][];
        for (int i = 0; i < width; i++)
        {
            finalBoard[i] = new int[height];
            for (int j = 0; j < height; j++)
            {
                finalBoard[i][j] = 0;
            }
        }

        List<Point> blocks = new List<Point>();

        Point p = new Point(UnityEngine.Random.Range(0,width), UnityEngine.Random.Range(0, height));
        blocks.Add(p);
        finalBoard[p.x][p.y] = 1;

        int count = 1;
        while (true)
        {
            int x = UnityEngine.Random.Range(0, blocks.Count);
            List<Direction> d = new List<Direction>
            {
                Direction.U,
                Direction.D,
                Direction.L,
                Direction.R,
            };

            List<Direction> _d = ShuffleList(d);
            bool find = false;
            for (int k = 0; k < _d.Count; k++)
            {
                bool down = false;
                if (!isReverse)
                {
                    down = (blocks[x].x % 2 == blocks[x].y % 2);
                }
                else
                {
                    down = (blocks[x].x % 2 != blocks[x].y % 2);
                }

                if (_d[k]== Direction.U)
                {
                    if (!down)
                    {
                        if (blocks[x].y + 1 < height)
                        {
                            if (finalBoard[blocks[x].x][blocks[x].y + 1] == 0)
                            {
                                finalBoard[blocks[x].x][blocks[x].y + 1] = 1;
                                blocks.Add(new Point(blocks[x].x, blocks[x].y + 1));
                                find = true;
                                break;
                            }
                        }
                    }
                }

                if (_d[k] == Direction.D)
                {
                    if (down)
                    {
                        if (blocks[x].y - 1 >= 0)
                        {
                            if (finalBoard[blocks[x].x][blocks[x].y - 1] == 0)
                            {
                                finalBoard[blocks[x].x][blocks[x].y - 1] = 1;
                                blocks.Add(new Point(blocks[x].x, blocks[x].y - 1));
                                find = true;
                                break;
                            }
                        }
                    }
                }

                if (_d[k] == Direction.L)
                {
                    if (blocks[x].x - 1 >= 0)
                    {
                        if (finalBoard[blocks[x].x - 1][blocks[x].y] == 0)
                        {
                            finalBoard[blocks[x].x - 1][blocks[x].y] = 1;
                            blocks.Add(new Point(blocks[x].x - 1, blocks[x].y));
                            find = true;
                            break;
                        }
                    }
                }

                if (_d[k] == Direction.R)
                {
                    if (blocks[x].x + 1 < width)
                    {
                        if (finalBoard[blocks[x].x + 1][blocks[x].y] == 0)
                        {
                            finalBoard[blocks[x].x + 1][blocks[x].y] = 1;
                            blocks.Add(new Point(blocks[x].x + 1, blocks[x].y));
                            find = true;
                            break;
                        }
                    }
                }
            }

            // A frontier cell with no free neighbour is dropped for good, because the grid only
            // fills up.
            if (!find)
            {
                blocks.RemoveAt(x);
            }
            else
            {
                count++;
            }
            // count starts at 1 for the seed cell and grows by one with each added cell.
            if (count == _blockTile)
            {
                break;
            }
        }
        return finalBoard;
    }
}
