using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class BoardTests
{
    [Fact]
    public void SquareCoordinateRoundTrips()
    {
        SquareCoordinate coordinate = new SquareCoordinate();
        Point point = coordinate.IndexToPuzzle(7);
        Assert.Equal(new Point(2, 1), point);
        Assert.Equal(7, coordinate.PuzzleToIndex(point));
        Assert.Equal(point, coordinate.WorldToPuzzle(coordinate.PuzzleToWorld(point)));
    }

    [Fact]
    public void PackageListOpensThroughTheHost()
    {
        Game.Start();
        Assert.Equal("Basic", Scene.CurrentScene().GetComponent<PackageSceneHandler>().title1.text);
    }
}
