/*
 * Turns a block's cell indices into board points and tests or claims a placement of those points
 * on a list of BoardInfo cells. SetData has to run first, because it fills points, rootIndex and
 * the orientation flag isUp that the other methods read. IsValidPosition checks one root point,
 * and PixBlockPosition scans the initial grid for the first root that passes. SetInitValidPosition
 * writes rootIndex, or -1 to release, into the covered cells and their mode-specific neighbors. A
 * cell whose index is 0 or more counts as taken, so marked neighbors also block later placements.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class CheckVaildInitPosition
{
    /// <summary>
    /// Board points of the block's cells, in the same order as subBlock; entry 0 is the cell whose
    /// orientation is checked.
    /// </summary>
    public List<Point> points = new List<Point>();
    public byte[] subBlock;
    /// <summary>
    /// Flips the parity rule for orientation, both for the block's first cell and for the tangram
    /// neighbor pattern.
    /// </summary>
    private bool isReverse;
    /// <summary>
    /// Orientation of the block's first cell, derived in SetData and compared against the board
    /// cell in tangram mode.
    /// </summary>
    private bool isUp;
    /// <summary>
    /// Value written into BoardInfo.index to mark cells as owned by this block.
    /// </summary>
    private int rootIndex;

    public void SetData(byte[] _subBlock, int _index, bool _isReverse)
    {
        // Clearing first lets one instance be reused for another block without keeping old points.
        points.Clear();

        subBlock = _subBlock;

        isReverse = _isReverse;
        
        rootIndex = _index;

        for (int index = 0; index < subBlock.Length; index++)
        {
            Point tempPoint = BlocksCoordinate.coordinate.coordinate.IndexToPuzzle(subBlock[index]);

            // Only the first cell sets isUp. An even x+y gives up unless reversed: (3,1) sums to
            // 4, so isUp is true, or false when _isReverse is set; (2,1) sums to 3 and gives the
            // opposite.
            if(index == 0)
            {
                if(isReverse)
                {
                    if((tempPoint.x + tempPoint.y) % 2 == 0)
                    {
                        isUp = false;
                    }
                    else
                    {
                        isUp = true;
                    }
                }
                else
                {
                    if((tempPoint.x + tempPoint.y) % 2 == 0)
                    {
                        isUp = true;
                    }
                    else
                    {
                        isUp = false;
                    }
                }
            }

            points.Add(tempPoint);
        }
    }
    
    /// <summary>
    /// Returns true only when every cell lands on a board entry and none of those entries is
    /// already owned (index 0 or more). In tangram mode the first cell's board entry must also face
    /// the same way as isUp. An empty points list passes.
    /// </summary>
    public bool IsValidPosition(List<BoardInfo> boardInfos, Point currentRootPoint)
    {
        for (int index = 0; index < points.Count; index++)
        {
            Point currentPoint = new Point();
            // GetItemIndex resolves the cell at this position relative to currentRootPoint; a
            // negative result means no board entry matches it.
            int itemIndex = GetItemIndex(out currentPoint, boardInfos, currentRootPoint, index);

            if(itemIndex < 0)
            {
                return false;
            }

            if(boardInfos[itemIndex].index >= 0)
            {
                return false;
            }

            if(index == 0)
            {
                if(boardInfos[itemIndex].isUp != isUp && GameMode.gameMode == GameType.TANGRAM_ORIGIN)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// isSet이 true인 경우 해당 영역 체크. false인 경우 체크 해제.
    /// </summary>
    public void SetInitValidPosition(List<BoardInfo> boardInfos, Point currentRootPoint, bool isSet)
    {
        // Cells that fall off the board are skipped. For each covered cell, the cell itself and
        // every neighbor found in boardInfos get rootIndex when isSet is true, or -1 when it is
        // false.
        for (int index = 0; index < points.Count; index++)
        {
            Point currentPoint = new Point();
            int itemIndex = GetItemIndex(out currentPoint, boardInfos, currentRootPoint, index);

            if (itemIndex >= 0)
            {
                boardInfos[itemIndex].index = (isSet ? rootIndex : -1);
                // In a game mode other than the three handled here the list stays empty, so only
                // the covered cells themselves are marked.
                List<Point> neighborPoints = new List<Point>();
                if(GameMode.gameMode == GameType.TANGRAM_ORIGIN)
                {
                    neighborPoints = GetNeighborPoints(currentPoint);
                }
                else if(GameMode.gameMode == GameType.SQUARE)
                {
                    neighborPoints = GetSquareNeighborPoints(currentPoint);
                }
                else if(GameMode.gameMode == GameType.HEXA)
                {
                    neighborPoints = GetHexaNeighborPoints(currentPoint);
                }

                for(int j = 0; j < neighborPoints.Count; ++j)
                {
                    // Neighbors with no matching board entry are ignored; a neighbor shared by two
                    // cells is simply written twice with the same value.
                    int tempIndex = boardInfos.FindIndex(item => item.point == neighborPoints[j]);
                    if (tempIndex >= 0)
                    {
                        boardInfos[tempIndex].index = (isSet ? rootIndex : -1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans the initial coordinate grid row by row, with h outer and w inner, so the lowest h and
    /// then the lowest w win. Returns the first root for which IsValidPosition holds, or
    /// (-100,-100) when no root fits.
    /// </summary>
    public Point PixBlockPosition(List<BoardInfo> boardInfos)
    {
        for(int h = 0; h < BlocksCoordinate.coordinate.initCoordinate.height; h++) 
        {
	        for(int w = 0; w < BlocksCoordinate.coordinate.initCoordinate.width; w++) 
            {
                if(IsValidPosition(boardInfos, new Point(w, h))) 
                {
                    return new Point(w, h);
                }
            }
        }
        return new Point(-100, -100);
    }

    /*************************************
    *TANGRAM
     ************************************/
    private List<Point> GetNeighborPoints(Point point)
    {
        // Ten fixed offsets: one and two steps left and right, one step in each y direction, and
        // the four diagonals. Two more follow from the facing, giving twelve points.
        List<Point> points = new List<Point>();
        points.Add(new Point(point.x - 1, point.y));
        points.Add(new Point(point.x + 1, point.y));
        points.Add(new Point(point.x - 2, point.y)); 
        points.Add(new Point(point.x + 2, point.y));

        points.Add(new Point(point.x, point.y + 1)); 
        points.Add(new Point(point.x, point.y - 1));

        points.Add(new Point(point.x - 1, point.y - 1)); 
        points.Add(new Point(point.x - 1, point.y + 1));
        points.Add(new Point(point.x + 1, point.y - 1)); 
        points.Add(new Point(point.x + 1, point.y + 1));
        
        // This local isUp comes from this point's own parity, using the same rule as SetData. An
        // up cell adds (x±2, y-1) and a down cell adds (x±2, y+1); for example, (4,2) unreversed
        // sums to 6, is up, and adds (2,1) and (6,1).
        bool isUp = false;
        if(isReverse)
        {
            if((point.x + point.y) % 2 == 0)
            {
                isUp = false;
            }
            else
            {
                isUp = true;
            }
        }
        else
        {
            if((point.x + point.y) % 2 == 0)
            {
                isUp = true;
            }
            else
            {
                isUp = false;
            }
        }

        if (isUp)
        {
            points.Add(new Point(point.x - 2, point.y - 1));
            points.Add(new Point(point.x + 2, point.y - 1));
        }
        else
        {
            points.Add(new Point(point.x - 2, point.y + 1));
            points.Add(new Point(point.x + 2, point.y + 1));
        }

        return points;
    }

    /******************
    *SQUARE
     *****************/
    private List<Point> GetSquareNeighborPoints(Point point)
    {
        // The eight surrounding cells, sides and diagonals.
        List<Point> points = new List<Point>();
        points.Add(new Point(point.x - 1, point.y)); 
        points.Add(new Point(point.x + 1, point.y));

        points.Add(new Point(point.x, point.y + 1)); 
        points.Add(new Point(point.x, point.y - 1));

        points.Add(new Point(point.x - 1, point.y - 1)); 
        points.Add(new Point(point.x - 1, point.y + 1));
        points.Add(new Point(point.x + 1, point.y - 1)); 
        points.Add(new Point(point.x + 1, point.y + 1));

        return points;
    }

    /******************
    *Hexa
     *****************/
    private List<Point> GetHexaNeighborPoints(Point point)
    {
        // Six neighbors in a column-offset layout: the two vertical ones, plus side neighbors
        // whose rows shift with column parity. For x=2 the sides are (1,y), (1,y-1), (3,y) and
        // (3,y-1). For x=3 they are (2,y+1), (2,y), (4,y+1) and (4,y).
        List<Point> points = new List<Point>();

        points.Add(new Point(point.x - 1, point.y + (point.x % 2 == 0 ? 0 : 1)));
        points.Add(new Point(point.x - 1, point.y - (point.x % 2 == 0 ? 1 : 0)));
        points.Add(new Point(point.x + 1, point.y + (point.x % 2 == 0 ? 0 : 1)));
        points.Add(new Point(point.x + 1, point.y - (point.x % 2 == 0 ? 1 : 0)));
        points.Add(new Point(point.x, point.y + 1));
        points.Add(new Point(point.x, point.y - 1));

        return points;
    }
}
