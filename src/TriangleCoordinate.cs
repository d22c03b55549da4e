/*
 * Uses the same index, cell and world mapping as the square grid, centred on the origin. Columns
 * step half of size and rows step 0.866 of size, so neighbouring triangle cells sit half a size
 * apart horizontally.
 */
using UnityEngine;

public class TriangleCoordinate : BlockCoordinate {
	public int _width = 5;
	public int _height = 5;
	public float _size = 2.0f;

	#region Property
	public int width{
		get{ return _width;}
		set{ _width = value;}
	}

	public int height{
		get{ return _height;}
		set{ _height = value;}
	}
	
	public float size{
		get{ return _size;}
		set{ _size = value;}
	}

	/// <summary>
	/// With size 2, column centres are 1 apart: width 5 puts column 0 at x -2 and column 4 at x 2.
	/// </summary>
	public float SizeX{
		get{ return size*0.5f;}
	}
	
	public float SizeY{
		// With size 2, rows are 1.732 apart, so row 0 of a height of 5 sits at y -3.464.
		get{ return size*0.866f;}
	}
	#endregion
	
	#region Method
	public bool Contains(Point point){
		if (point.x < 0)
			return false;
		
		if (point.x >= width)
			return false;
		
		if (point.y < 0)
			return false;
		
		if (point.y >= height)
			return false;

		return true;
	}
	public Point IndexToPuzzle(int index){
		Point point;
		// Row-major with no bounds check; Contains tests the same rectangle as the square grid.
		point.x = index % width;
		point.y = index / width;
		return point;
	}

	public int PuzzleToIndex(int x, int y){
		return x + y * width;
	}
	public int PuzzleToIndex(Point point){
		return PuzzleToIndex(point.x, point.y);
	}

	public Point WorldToPuzzle(Vector3 position){

		Point point;
		// Divides by the scaled steps, so with width 5 and size 2 a world x of -2 maps back to
		// column 0.
		point.x = (int)Mathf.Round(position.x / SizeX + width/2f - 0.5f);
		point.y = (int)Mathf.Round(position.y / SizeY + height/2f - 0.5f);

		return point;
	}
	
	public Vector3 PuzzleToWorld(Point point){
		return PuzzleToWorld(point.x, point.y);
	}
	
	public Vector3 PuzzleToWorld(float x, float y){
		Vector3 world = Vector3.zero;

		world.x = (x - width/2f + 0.5f) * SizeX;
		world.y = (y - height/2f + 0.5f) * SizeY;
		world.z = 0.0f;
		
		return world;
	}
	#endregion
}
