/*
 * Maps between a row-major index, grid cells and world positions for a width-by-height hexagon
 * board centred on the origin. Columns sit SizeX*0.75 apart and odd columns are raised half a row.
 * WorldToPuzzle picks the nearest column first, then rounds the row with that column's offset.
 */
using UnityEngine;

public class HexaCoordinate : BlockCoordinate
{
	public int _width = 5;
	public int width
	{
		get { return _width; }
		set { _width = value; }
	}

	
	public int _height = 5;
	public int height
	{
		get { return _height; }
		set { _height = value; }
	}

	public float _size = 2.0f;
	public float size
	{
		get { return _size; }
		set { _size = value; }
	}

	public float SizeX	{	get { return size;			} }
	/// <summary>
	/// 0.866 approximates sqrt(3)/2, so with size 2 a row is about 1.732 units high.
	/// </summary>
	public float SizeY	{	get { return size * 0.866f;	} }

	public bool Contains(Point point)
	{
		if(point.x < 0)		return false;
		if(point.x >= width)	return false;
		if(point.y < 0)		return false;
		if(point.y >= height)	return false;

		return true;
	}

	public Point IndexToPuzzle(int index)
	{
		Point result;
		// With width 5, index 7 gives x = 2, y = 1; PuzzleToIndex reverses it as 2 + 1*5 = 7.
		result.x = index % width;
		result.y = index / width;
		
		return result;			
	}

	public Point IndexToPuzzle(int _index, int _width, int _height)
	{
		Point result;
		result.x = _index % _width;
		result.y = _index / _width;
		
		return result;			
	}

	public int PuzzleToIndex(int x, int y)
	{
		return x + y * width;
	}

	public int PuzzleToIndex(Point point)
	{
		return PuzzleToIndex(point.x, point.y);

	}
	
	public Point WorldToPuzzle(Vector3 position)
	{
		Point result;

		// With width 5 and size 2, world x 0 gives 0/1.5 + 2.5 - 0.5 = 2, the middle column.
		result.x = (int)Mathf.Round(position.x / (SizeX*0.75f) + width / 2.0f - 0.5f);

		if(result.x % 2 == 0)
		{
			result.y = (int)Mathf.Round(position.y / SizeY + height / 2.0f - 0.5f);
		}
		else
		{
			// Odd columns remove their half-row lift before dividing, matching PuzzleToWorld.
			result.y = (int)Mathf.Round((position.y - SizeY / 2.0f) / SizeY + height / 2.0f - 0.5f);
		}
		return result;
	}

	public Vector3 PuzzleToWorld(Point point)
	{
		return PuzzleToWorld(point.x, point.y);	
	}

	public Vector3 PuzzleToWorld(float x, float y)
	{
		Vector3 result = Vector3.zero;

		result.x = (x - width / 2.0f + 0.5f) * SizeX*0.75f;
		if(x % 2 == 0)
			result.y = (y - height / 2.0f + 0.5f) * SizeY;
		else
			result.y = (y - height / 2.0f + 0.5f) * SizeY + SizeY / 2.0f;

		result.z = 0;

		return result;		
	}

	public Vector3 PuzzleToWorld(int _x, int _y, int _width, int _height)
	{
		Vector3 result = Vector3.zero;

		result.x = (_x - _width / 2.0f + 0.5f) * SizeX*0.75f;

		if(_x % 2 == 0)
			result.y = (_y - _height / 2.0f + 0.5f) * SizeY;
		else
			result.y = (_y - _height / 2.0f + 0.5f) * SizeY + SizeY / 2.0f;

		result.z = 0;

		return result;		
	}
}
