using UnityEngine;

public static class Utils
{
    /// <summary>
    /// 0 &lt;= p &lt; size on both axes.
    /// </summary>
    public static bool IsInside(Vector2Int p, Vector2Int size)
    {
        return p.x >= 0 && p.y >= 0 && p.x < size.x && p.y < size.y;
    }

    public static Vector2Int Size<T>(this T[,] array)
    {
        return new Vector2Int(array.GetLength(0), array.GetLength(1));
    }

    /// <summary>
    /// One quarter turn clockwise takes (x, y) to (y, -x): up turns into right.
    /// </summary>
    public static Vector2Int RotateCW(this Vector2Int v, int quarterTurns)
    {
        for (var i = 0; i < (quarterTurns % 4 + 4) % 4; i++)
        {
            v = new Vector2Int(v.y, -v.x);
        }

        return v;
    }

    public static Vector2 RotateCW(this Vector2 v, int quarterTurns)
    {
        for (var i = 0; i < (quarterTurns % 4 + 4) % 4; i++)
        {
            v = new Vector2(v.y, -v.x);
        }

        return v;
    }

    public static Vector2Int RotateCCW(Vector2Int v, int quarterTurns)
    {
        return RotateCW(v, -quarterTurns);
    }

    /// <summary>
    /// Each axis into [-extent, extent].
    /// </summary>
    public static Vector2 Clamp(Vector2 v, Vector2 extent)
    {
        return new Vector2(Mathf.Clamp(v.x, -extent.x, extent.x), Mathf.Clamp(v.y, -extent.y, extent.y));
    }

    public static Vector2Int FloorToInt(this Vector2 v)
    {
        return new Vector2Int(Mathf.FloorToInt(v.x), Mathf.FloorToInt(v.y));
    }
}
