/*
 * Tests the Breakout rules: the starting layout, bounces off walls, bricks and the paddle, losing
 * the ball, paddle limits and a refill after the last brick. Game() resets a board and then places
 * the ball and its velocity directly.
 */
using System.Linq;
using TestBreakeout;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    static BreakoutGame Game(float x, float y, float vx, float vy)
    {
        var g = new BreakoutGame();
        g.OnReset();
        g.ball = new Vector2(x, y);
        g.bvel = new Vector2(vx, vy);
        return g;
    }

    static int Count(BreakoutGame g, Tile t) => g.tile.Cast<Tile>().Count(v => v == t);

    [Fact]
    public void OnResetLaysWallsBricksAndPaddle()
    {
        var g = new BreakoutGame();
        g.OnReset();
        for (int i = 0; i < 20; i++)
        {
            Assert.Equal(Tile.Wall, g.tile[0, i]);
            Assert.Equal(Tile.Wall, g.tile[i, 0]);
            Assert.Equal(Tile.Wall, g.tile[i, 19]);
        }
        Assert.Equal(90, g.brickNum);
        Assert.Equal(90, Count(g, Tile.Brick));
        // Bricks fill rows 5 to 9 in columns 1 to 18, which gives 5 * 18 = 90.
        Assert.All(Enumerable.Range(5, 5), y => Assert.Equal(Tile.Brick, g.tile[y, 1]));
        Assert.Equal(new[] { 8, 9, 10, 11 }, Enumerable.Range(0, 20).Where(x => g.tile[18, x] == Tile.Board));
        // Row 19 has no wall under it, so a ball that passes the paddle leaves the grid.
        Assert.Equal(Tile.Empty, g.tile[19, 10]);
    }

    [Fact]
    public void BallBouncesOffWallsAndBreaksTheBrickItEnters()
    {
        // Moving left by 0.6 from x 1.2 would enter the wall column, so only the x velocity
        // reflects.
        var wall = Game(1.2f, 12.5f, -0.6f, 0);
        wall.Update();
        Assert.True(wall.bvel.x > 0);
        Assert.Equal(90, wall.brickNum);

        // Moving up by 0.6 from y 10.2 reaches y 9.6, inside the brick at row 9, column 10.
        var brick = Game(10.5f, 10.2f, 0, -0.6f);
        brick.Update();
        Assert.True(brick.event_hitBrick);
        Assert.Equal(89, brick.brickNum);
        Assert.Equal(Tile.Empty, brick.tile[9, 10]);
        Assert.True(brick.bvel.y > 0 && brick.ball.y > 10);

        // Neither side tile is solid, so the diagonal brick reflects both axes.
        var corner = Game(10.9f, 10.1f, 0.3f, -0.3f);
        // Clears the tile straight above first; the step from (10.9, 10.1) to (11.2, 9.8) then
        // enters only the diagonal brick at column 11, row 9.
        corner.HitBrick(10, 9);
        corner.Update();
        Assert.Equal(Tile.Empty, corner.tile[9, 11]);
        Assert.True(corner.bvel.x < 0 && corner.bvel.y > 0);
    }

    [Fact]
    public void PaddleSendsTheBallUpSteeredByWhereItLands()
    {
        var g = Game(11.5f, 17.5f, 0, 0);
        // Landing on column 11, the paddle's right end, sends the ball up and to the right without
        // changing its speed.
        g.SetBallVel(100, BreakoutGame.ballSpeed);
        g.Update();
        Assert.True(g.event_hitBoard);
        Assert.True(g.bvel.y < 0 && g.bvel.x > 0);
        Assert.Equal(BreakoutGame.ballSpeed, g.bvel.magnitude, 4);
    }

    [Fact]
    public void BallLostThroughTheBottomComesBack()
    {
        // At x 5.5 the ball misses the paddle on columns 8 to 11 and falls out, then comes back at
        // (10, 12) moving down.
        var g = Game(5.5f, 18.5f, 0, 0.6f);
        g.Update();
        Assert.Equal(new Vector2(10, 12), g.ball);
        Assert.True(g.bvel.y > 0);
    }

    [Fact]
    public void OnMoveKeepsThePaddleInsideTheWalls()
    {
        var g = new BreakoutGame();
        g.OnReset();
        // The paddle is clamped to columns 1 to 4 on the left and 15 to 18 on the right, beside
        // the walls.
        g.OnMove(-20);
        Assert.Equal(new[] { 1, 2, 3, 4 }, Enumerable.Range(0, 20).Where(x => g.tile[18, x] == Tile.Board));
        g.OnMove(30);
        Assert.Equal(new[] { 15, 16, 17, 18 }, Enumerable.Range(0, 20).Where(x => g.tile[18, x] == Tile.Board));
        Assert.Equal(Tile.Wall, g.tile[18, 19]);
    }

    [Fact]
    public void BreakingTheLastBrickLaysANewLevel()
    {
        var g = Game(10.5f, 10.2f, 0, -0.6f);
        // Clears 89 of the 90 bricks, leaving only the brick at (10, 9) that the ball is about to
        // enter.
        for (int y = 5; y < 10; y++)
            for (int x = 1; x < 19; x++)
                if (y != 9 || x != 10)
                    g.HitBrick(x, y);
        Assert.Equal(1, g.brickNum);
        g.Update();
        Assert.Equal(90, g.brickNum);
        Assert.Equal(90, Count(g, Tile.Brick));
    }
}
