namespace TestBreakeout
{
    /// <summary>
    /// What stands on one cell of the 20x20 grid; Empty is 0, so a new grid starts empty.
    /// </summary>
    public enum Tile
    {
        Empty,
        Wall,
        Brick,
        Board,
        Ball
    }
}
