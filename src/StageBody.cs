using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The body parts joined edge to edge across stage cells, found by a flood fill from one part, and
/// the level that the finished body reaches.
/// </summary>
public class StageBody
{
    /// <summary>
    /// Every part reached, the start first.
    /// </summary>
    public List<CellBodyPart> bodyParts = new();
    public List<StageLine> lines = new();
    public MaskPreset finalMask;
    public int finalRotation;
    public StageBodyLevel level;
    public Rect rect;
    public List<Card> bodyCards = new();

    private bool isOpen;

    /// <summary>
    /// Stage has already set start.stageBody to this body. An edge with no opposite, or facing off
    /// the grid, leaves the body open.
    /// </summary>
    public void DoSearch(StageCell[,] cells, CellBodyPart start)
    {
        bodyParts.Add(start);

        // The list grows while it is walked, so each part reached is searched once.
        for (var i = 0; i < bodyParts.Count; i++)
        {
            var bodyPart = bodyParts[i];

            foreach (var edge in bodyPart.edges)
            {
                var facing = bodyPart.data.cell.ID + Utils.RotateCW(Vector2Int.up, edge.edgeIndex);

                if (!Utils.IsInside(facing, cells.Size()) || !cells[facing.x, facing.y].TryGetOppositeEdge(edge, out var opposite))
                {
                    isOpen = true;
                    continue;
                }

                if (opposite.bodyPart.stageBody == null)
                {
                    opposite.bodyPart.stageBody = this;
                    bodyParts.Add(opposite.bodyPart);
                }
            }
        }

        BakeLines();

        // A tie goes to the first found, since the groups keep the order they were found in.
        finalMask = bodyParts.GroupBy(x => x.mask).OrderByDescending(x => x.Count()).First().Key;
        finalRotation = bodyParts.Where(x => x.mask == finalMask).GroupBy(x => x.maskRotation).OrderByDescending(x => x.Count()).First().Key;

        if (isOpen)
        {
            level = StageBodyLevel.Drafting;
        }
        else if (bodyParts.All(x => x.mask == finalMask && x.maskRotation == finalRotation) && bodyParts.Count == finalMask.area)
        {
            level = StageBodyLevel.Complete;
        }
        else if (lines.All(x => x.isClosed))
        {
            level = StageBodyLevel.EyeMatched;
        }
        else
        {
            level = StageBodyLevel.Available;
        }

        var cellRects = bodyParts.Select(x => Stage.instance.GetCellPosition(x.data.cell.ID)).ToList();
        rect = Rect.MinMaxRect(cellRects.Min(x => x.xMin), cellRects.Min(x => x.yMin), cellRects.Max(x => x.xMax), cellRects.Max(x => x.yMax));

        bodyCards = bodyParts.Select(x => x.data.cell.bodyCard).Where(x => x != null).Distinct().ToList();
    }

    /// <summary>
    /// Line ends are baked into stage units; parts that share a baked end, directly or through
    /// others, make one StageLine.
    /// </summary>
    private void BakeLines()
    {
        var lineParts = bodyParts.SelectMany(x => x.lines).ToList();

        foreach (var linePart in lineParts)
        {
            Vector2 cellID = linePart.bodyPart.data.cell.ID;
            linePart.Abaked = cellID + linePart.A;
            linePart.Bbaked = cellID + linePart.B;
        }

        foreach (var linePart in lineParts.Where(x => x.stageLine == null))
        {
            var line = new StageLine();
            lines.Add(line);
            linePart.stageLine = line;
            line.lineParts.Add(linePart);

            for (var i = 0; i < line.lineParts.Count; i++)
            {
                foreach (var other in lineParts.Where(x => x.stageLine == null && StageLine.Touches(x, line.lineParts[i])))
                {
                    other.stageLine = line;
                    line.lineParts.Add(other);
                }
            }
        }
    }
}

public class StageLine
{
    public List<CellLinePart> lineParts = new();

    /// <summary>
    /// Every end of its parts is shared with another part.
    /// </summary>
    public bool isClosed => lineParts.All(x => lineParts.Any(y => y != x && HasEnd(y, x.Abaked)) && lineParts.Any(y => y != x && HasEnd(y, x.Bbaked)));

    public static bool Touches(CellLinePart a, CellLinePart b)
    {
        return HasEnd(a, b.Abaked) || HasEnd(a, b.Bbaked);
    }

    private static bool HasEnd(CellLinePart linePart, Vector2 end)
    {
        return linePart.Abaked == end || linePart.Bbaked == end;
    }
}
