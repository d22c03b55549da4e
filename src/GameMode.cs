using UnityEngine;

public enum GameType
{
	TRIANGLE = 0,
	HEXA
}

public static class GameMode
{
    public static GameType gameMode = GameType.TRIANGLE;

    public static bool isDaily = false;
}
