using System.Collections.Generic;
using UnityEngine;

public struct Point
{
    public int x;
    public int y;

    public Point(int _x, int _y)
    {
        x = _x;
        y = _y;
    }

    public static bool operator ==(Point a, Point b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Point a, Point b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Point && this == (Point)obj;
    }

    public override int GetHashCode()
    {
        return x * 397 ^ y;
    }

    public override string ToString()
    {
        return string.Format("({0},{1})", x, y);
    }
}

/// <summary>
/// One cell of a board: index is the piece that holds it, -1 when free.
/// </summary>
public class BoardInfo
{
    public Point point;
    public int index = -1;
    public bool isUp;
}

public interface BlockCoordinate
{
    int width { get; set; }
    int height { get; set; }
    float size { get; set; }
    float SizeX { get; }
    float SizeY { get; }
    bool Contains(Point point);
    Point IndexToPuzzle(int index);
    int PuzzleToIndex(int x, int y);
    int PuzzleToIndex(Point point);
    Point WorldToPuzzle(Vector3 position);
    Vector3 PuzzleToWorld(Point point);
    Vector3 PuzzleToWorld(float x, float y);
}

/// <summary>
/// The coordinates in play: the board of the current GameType, the tray where pieces start, and
/// the largest board the level editor grows pieces on.
/// </summary>
public static class BlocksCoordinate
{
    public class Coordinates
    {
        public TriangleCoordinate triangle = new TriangleCoordinate();
        public SquareCoordinate square = new SquareCoordinate();
        public HexaCoordinate hexa = new HexaCoordinate();
        public BlockCoordinate initCoordinate = new SquareCoordinate { width = 12, height = 5 };
        public BlockCoordinate defaultCoordinate = new TriangleCoordinate { width = 10, height = 10 };

        public BlockCoordinate coordinate
        {
            get
            {
                if (GameMode.gameMode == GameType.SQUARE)
                {
                    return square;
                }
                if (GameMode.gameMode == GameType.HEXA)
                {
                    return hexa;
                }
                return triangle;
            }
        }
    }

    public static Coordinates coordinate = new Coordinates();
}

public partial class CheckVaildInitPosition
{
    /// <summary>
    /// The board cell under the piece's index-th point when its first point sits on the root
    /// point, or -1 off the board.
    /// </summary>
    private int GetItemIndex(out Point currentPoint, List<BoardInfo> boardInfos, Point currentRootPoint, int index)
    {
        int x = currentRootPoint.x + points[index].x - points[0].x;
        int y = currentRootPoint.y + points[index].y - points[0].y;
        if (GameMode.gameMode == GameType.HEXA)
        {
            // Odd columns sit half a cell higher, so a shift across columns moves the rows with it.
            y += (x >> 1) - (points[index].x >> 1) - (currentRootPoint.x >> 1) + (points[0].x >> 1);
        }
        Point target = new Point(x, y);
        currentPoint = target;
        return boardInfos.FindIndex(item => item.point == target);
    }
}
