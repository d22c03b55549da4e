/*
 * Maps between cell indices, grid cells and world positions for a width by height grid of square
 * cells of side size, centred on the world origin. Indices run row by row, and PuzzleToWorld and
 * WorldToPuzzle invert each other for whole cells.
 */
using UnityEngine;

public class SquareCoordinate : BlockCoordinate{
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
	
	public float SizeX{
		get{ return size;}
	}
	
	public float SizeY{
		get{ return size;}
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
		// Row-major: with width 5, index 7 gives x 2, y 1. There is no bounds check, so pair it
		// with Contains.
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
		// Rounds to the nearest cell. With width 5 and size 2, x -4 gives -2 + 2.5 - 0.5 = 0.
		point.x = (int)Mathf.Round(position.x / SizeX + width/2f - 0.5f);
		point.y = (int)Mathf.Round(position.y / SizeY + height/2f - 0.5f);
		
		return point;
	}
	
	public Vector3 PuzzleToWorld(Point point){
		return PuzzleToWorld(point.x, point.y);
	}
	
	public Vector3 PuzzleToWorld(float x, float y){
		Vector3 world = Vector3.zero;
		
		// Cell centres are offset by half the grid: with width 5 and size 2, cell 0 sits at x -4
		// and cell 4 at x 4.
		world.x = (x - width/2f + 0.5f) * SizeX;
		world.y = (y - height/2f + 0.5f) * SizeY;
		world.z = 0.0f;
		
		return world;
	}
	#endregion
}
