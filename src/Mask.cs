/*
 * Serializable data for the mask puzzle. CardConstructor records a card prefab with a grid cell
 * and a quarter-turn count, and places a clone of it on the Stage. MaskPreset is an asset that
 * holds a 2D grid of MaskCellPreset, display text, sprites and the reward cards the Stage queues
 * once the mask is finished. Its area and size properties read that grid lazily and cache the
 * result.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

[Serializable]
public struct CardConstructor
{
    public Card card;
    public Vector2Int position;
    public int rotation;

    /// <summary>
    /// Places the clone at the centre of its cell's rect from Stage.GetCellPosition and turns it by
    /// -90 degrees per step, so rotation 1 gives a z angle of -90 and rotation 2 gives -180.
    /// </summary>
    public Card Instantiate()
    {
        var instance = UnityEngine.Object.Instantiate(card);
        instance.transform.position = Stage.instance.GetCellPosition(position).center;
        instance.position = position;
        instance.rotation = rotation;
        instance.transform.eulerAngles = new Vector3(0, 0, rotation * -90);

        return instance;
    }
}

[CreateAssetMenu(fileName = "MaskPreset", menuName = "MaskPreset")]
public class MaskPreset : SerializedScriptableObject
{
    private const string materialPath = "Assets/Shaders/MaskEditor.mat";
    private static Material maskEditorMaterial;

    public List<CardConstructor> rewards = new();

    public Sprite fullSprite;
    public Sprite lineSprite;
    public string title;
    public string inspiration;

    private int _area = 0;

    public int area
    {
        get
        {
            // Counts the cells that hold at least one body. If none do, _area stays 0 and the grid
            // is scanned again on each read.
            if (_area <= 0)
            {
                for (int x = 0; x < cellPresets.GetLength(0); x++)
                {
                    for (int y = 0; y < cellPresets.GetLength(1); y++)
                    {
                        var cell = cellPresets[x, y];
                        if (cell == null || cell.data == null || cell.data.bodys.Count == 0) continue;
                        _area++;
                    }
                }
            }

            return _area;
        }
    }

    private Vector2Int _size = Vector2Int.zero;
    public Vector2Int size
    {
        get
        {
            if (_size == Vector2Int.zero)
            {
                _size = new Vector2Int(this.cellPresets.GetLength(0), this.cellPresets.GetLength(1));
            }
            return _size;
        }
    }

    public MaskCellPreset[,] cellPresets;

    private void DrawCellBackground(Rect rect, MaskCellPreset cell)
    {
    }

    private MaskCellPreset DrawCell(Rect rect, MaskCellPreset cell)
    {
        return cell;
    }
}

[Serializable]
public class MaskCellPreset
{
    public Vector2Int ID;

    public CellData data = null;
}
