using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules of a body's level, on a row of stage cells laid by hand as the cards would print them
/// and analysed by the running Stage.
/// </summary>
public class StageBodyTests
{
    /// <summary>
    /// Only cells 0 and 1 get printed; cell 2 stays empty, so an edge facing it faces nothing.
    /// </summary>
    private readonly StageCell[,] cells = new StageCell[3, 1];
    private readonly MaskPreset sun, moon;

    public StageBodyTests()
    {
        Game.Play();
        // The book's map order decides these: the first key is used as Sun and the last as Moon.
        sun = BookView.instance.maskSaveMap.Keys.First();
        moon = BookView.instance.maskSaveMap.Keys.Last();
        for (var i = 0; i < 3; i++)
        {
            cells[i, 0] = new StageCell { ID = new Vector2Int(i, 0) };
        }
    }

    /// <summary>
    /// Puts the mask's cell (anchorX, 0), turned, on stage cell (x, 0).
    /// </summary>
    private CellBodyPart Print(int x, MaskPreset mask, int anchorX, int rotation)
    {
        var data = mask.cellPresets[anchorX, 0].data.GetRotated(rotation);
        // The printed data does not carry its mask, so it is set here.
        data.bodys[0].mask = mask;
        cells[x, 0].data = data;
        return data.bodys[0];
    }

    private void Analyze()
    {
        // The stage's cells are replaced so the analysis sees only this row.
        Stage.instance.cells = cells;
        typeof(Stage).GetMethod("AnalyzeStageCells", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Stage.instance, null);
    }

    [Fact]
    public void BodyStaysOpenWhileAnEdgeFacesNothingOrLeavesTheGrid()
    {
        var facingEmptyCell = Print(1, sun, 0, 0);
        // Sun's cell 1 on stage cell 0 faces off the grid at x = -1.
        var facingOffGrid = Print(0, sun, 1, 0);

        Analyze();

        Assert.Equal(StageBodyLevel.Drafting, facingEmptyCell.stageBody.level);
        Assert.Equal(StageBodyLevel.Drafting, facingOffGrid.stageBody.level);
    }

    [Theory]
    [InlineData("Sun", 1, 0, StageBodyLevel.Complete)]
    [InlineData("Sun", 0, 2, StageBodyLevel.EyeMatched)]
    [InlineData("Moon", 1, 0, StageBodyLevel.Available)]
    public void ClosedBodyIsCompleteEyeMatchedOrAvailable(string mask, int anchorX, int rotation, StageBodyLevel level)
    {
        var first = Print(0, sun, 0, 0);
        // Rotation 2 turns the cell round, which still closes the body but only up to EyeMatched.
        var second = Print(1, mask == "Sun" ? sun : moon, anchorX, rotation);

        Analyze();

        Assert.Same(first.stageBody, second.stageBody);
        Assert.Equal(level, first.stageBody.level);
        // The final mask stays Sun even when the second half comes from Moon.
        Assert.Same(sun, first.stageBody.finalMask);
    }

    [Fact]
    public void TieGoesToTheMaskFoundFirst()
    {
        var first = Print(0, moon, 0, 0);
        Print(1, sun, 1, 0);

        Analyze();

        // Moon's cell is printed first, on cell 0, so it wins the tie.
        Assert.Same(moon, first.stageBody.finalMask);
    }
}
