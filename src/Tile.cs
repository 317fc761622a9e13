namespace TestBreakeout
{
    /// <summary>
    /// What stands on one cell of the 20x20 grid; Empty is 0, so writing 0 clears a cell.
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
