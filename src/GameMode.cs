using UnityEngine;

public enum GameType
{
	TRIANGLE = 0,
	HEXA,
	SQUARE,
	// The triangle mode's second name: its placement rules run under it.
	TANGRAM_ORIGIN = TRIANGLE
}

public static class GameMode
{
    public static GameType gameMode = GameType.TRIANGLE;

    public static bool isDaily = false;
}
