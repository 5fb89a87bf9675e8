/*
 * Scene controller for the card board. It owns the card list, a grid of StageCell that is rebuilt
 * from scratch after each drop or spawn, and a queue of CardConstructor entries to spawn. A key
 * press starts the game and spawns the start cards. Dropping a dragged card snaps it to a cell,
 * reprints every card into fresh cells and runs AnalyzeStageCells, which groups body parts into
 * StageBody objects and hands finished ones to MaskFinishView; that view's FadeOut calls
 * StartSpawnCards to place their rewards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Stage : MonoBehaviour
{
    public static Stage instance { get; private set; }

    private void Awake()
    {
        // Serialized colours and the dragging height are copied into statics here, so any code
        // reading them must run after this Awake.
        instance = this;

        audioSource = GetComponent<AudioSource>();

        EdgeColor_Common = edgeColor_common;
        EdgeColor_Hover = edgeColor_hover;
        EdgeColor_Drag = edgeColor_drag;
        EdgeColor_Pressed = edgeColor_pressed;
        DraggingHeight = draggingHeight;

        // World extent of the board; DoDraggingCard uses half of it as the drag bound.
        actualSize = (Vector2)mapSize * unitSize;

        InitCells();
    }

    public static Color EdgeColor_Common;
    public static Color EdgeColor_Hover;
    public static Color EdgeColor_Drag;
    public static Color EdgeColor_Pressed;
    public static float DraggingHeight;

    [SerializeField]
    private Vector2Int mapSize;

    [SerializeField]
    private Vector2Int cardSize;

    [SerializeField]
    private float unitSize;

    [SerializeField]
    private float draggingHeight = 0.2f;

    [SerializeField]
    private Color edgeColor_common;

    [SerializeField]
    private Color edgeColor_hover;

    [SerializeField]
    private Color edgeColor_drag;

    [SerializeField]
    private Color edgeColor_pressed;

    [SerializeField]
    private Camera screenCamera;

    [SerializeField]
    private GameObject gameStarter;

    [SerializeField]
    private List<CardConstructor> startConstructors = new();

    [SerializeField]
    private List<AudioClip> paper_fetch = new List<AudioClip>();

    [SerializeField]
    private List<AudioClip> paper_drop = new List<AudioClip>();

    private AudioSource audioSource;

    private Vector2 actualSize;

    public List<Card> cards = new();
    public List<CardConstructor> cardsToSpawn = new();

    public bool enableDragging = true;
    public bool gameStarted = false;

    #region Scene update
    private void Update()
    {
        // GameStartCoroutine sets gameStarted at once, so only the first key press starts the
        // game. After that, R reloads the scene.
        if (Input.anyKeyDown && !gameStarted) StartCoroutine(GameStartCoroutine());

        if (Input.GetKeyDown(KeyCode.R) && gameStarted) SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);

        if (gameStarted)
        {
            // Shifts the camera by 0.005 of the mouse's world point, keeping the camera's own z.
            var pos = screenCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenCamera.transform.position.z - screenCamera.nearClipPlane));
            pos *= 0.005f;
            screenCamera.transform.position = new (pos.x, pos.y, screenCamera.transform.position.z);
        }

        DoDraggingCard();
    }

    private IEnumerator GameStartCoroutine()
    {
        gameStarted = true;
        enableDragging = false;

        Vector3 startPosition = gameStarter.transform.position;
        Vector3 endPosition = startPosition + new Vector3(0f, 20f, 0);

        yield return new DoFor(0.5f, t => gameStarter.transform.position = Vector3.Lerp(startPosition, endPosition, t * t));

        cardsToSpawn.AddRange(startConstructors);

        StartSpawnCards();

        yield return null;
    }
    #endregion

    #region Stage operations
    /// <summary>
    /// Setting the same card does nothing. Otherwise the previous card returns to Common and the
    /// new one, if any, goes to Drag.
    /// </summary>
    public Card draggingCard { get => _draggingCard; set
        {
            if (value == _draggingCard)
            {
                return;
            }

            if (_draggingCard)
            {
                _draggingCard.state = CardState.Common;
            }

            _draggingCard = value;

            if (_draggingCard)
            {
                _draggingCard.state = CardState.Drag;
            }
        }
    }

    private Card _draggingCard;

    public void StartDraggingCard(Card card)
    {
        if (!enableDragging) return;
        if (card == draggingCard) return;

        draggingCard = card;

        audioSource.PlayOneShot(paper_fetch[Random.Range(0, paper_fetch.Count)]);

        // Moving the card to the end of the list and then renumbering gives it the highest order;
        // with three cards the orders are 2, 4 and 6.
        cards.Remove(card);
        cards.Add(card);

        for (var i = 0; i < cards.Count; i++)
        { 
            cards[i].SetOrder(i * 2 + 2);
        }
    }

    public void DoDraggingCard()
    {
        if (draggingCard == null) return;

        if (Input.mouseScrollDelta.y != 0)
        {
            draggingCard.Rotate(Input.mouseScrollDelta.y > 0);
        }

        // The bound is half the board minus half the card, with the axes swapped for a horizontal
        // card. For mapSize (8,6), unitSize 1 and cardSize (2,4), the bound is (3,1), or (2,2)
        // when horizontal.
        var offset = actualSize / 2;

        var size = (Vector2)cardSize * 0.5f * unitSize;

        if (draggingCard.isHorizontal)
        {
            size = new (size.y, size.x);
        }

        Vector2 mousePos = screenCamera.ScreenToWorldPoint(Input.mousePosition);

        var clamped = Utils.Clamp(mousePos, offset - size);

        // Eases toward the bounded point at ten times the frame time instead of snapping, and
        // keeps the card's z.
        draggingCard.transform.position = Vector3.Lerp(draggingCard.transform.position, new(clamped.x, clamped.y, draggingCard.transform.position.z), Time.deltaTime * 10);
    }

    public void FinishDraggingCard(Card card)
    {
        if (draggingCard != card) return;

        draggingCard = null;

        audioSource.PlayOneShot(paper_drop[Random.Range(0, paper_drop.Count)]);

        // Inverse of GetCellPosition: floor the position measured in cells, then shift by half the
        // map using integer division. For unitSize 1, mapSize (8,6) and position (-0.3, 1.7), the
        // cell is (-1,1) + (4,3) = (3,4).
        card.position = ((Vector2)card.transform.position / unitSize).FloorToInt() + mapSize / 2;

        // Cells are rebuilt empty and every card reprints itself in list order, so after a drop
        // the grid reflects the whole layout.
        InitCells();

        cards.ForEach(a => a.PrintToStage(cells));

        AnalyzeStageCells();
    }

    /// <summary>
    /// The rect's minimum corner is unitSize times the index minus half the map size, which centres
    /// the grid on the origin. Index (3,4) with mapSize (8,6) and unitSize 1 gives min (-1,1) and
    /// centre (-0.5,1.5).
    /// </summary>
    public Rect GetCellPosition(Vector2Int index) => new(unitSize * ((Vector2)index - (Vector2)mapSize * 0.5f), Vector2.one * unitSize);

    public void DestroyCard(Card card)
    {
        cards.Remove(card);

        Destroy(card.gameObject);
    }

    public void StartSpawnCards()
    {
        StartCoroutine(SpawnCards());
    }

    private IEnumerator SpawnCards()
    {
        // Spawns queued cards half a second apart and renumbers the orders after each one, so
        // later cards draw above earlier ones. Cells are printed and analysed once, after the
        // loop.
        foreach (var item in cardsToSpawn)
        {
            var card = item.Instantiate();

            cards.Add(card);

            for (var i = 0; i < cards.Count; i++)
                cards[i].SetOrder(i * 2 + 2);

            yield return new WaitForSeconds(0.5f);
        }

        InitCells();

        cards.ForEach(card => card.PrintToStage(cells));

        cardsToSpawn.Clear();

        // Dragging resumes before the analysis, which may call FinishDragging and turn it off
        // again at once.
        enableDragging = true;

        AnalyzeStageCells();

        yield return null;
    }
    #endregion

    #region Cells
    /// <summary>
    /// [mapsize.x, mapsize.y]
    /// </summary>
    [System.NonSerialized]
    public StageCell[,] cells;

    /// <summary>
    /// Scratch reference to the cell being visited, used by AnalyzeStageCells and its lambdas.
    /// </summary>
    private StageCell cell;

    private void InitCells()
    {
        cells = new StageCell[mapSize.x, mapSize.y];

        for (var i = 0; i < mapSize.x; i++)
            for (var j = 0; j < mapSize.y; j++)
                cells[i, j] = new StageCell() { ID = new(i, j) };
    }

    private void OnDrawGizmos()
    {
        if (mapSize == Vector2Int.zero || unitSize <= 0) return;

        // Falls back to mapSize while cells is still null, before Awake has built it.
        var size = cells != null ? cells.Size() : mapSize;

        var pos = transform.position;

        var edgeSize = unitSize * 0.08f;

        Gizmos.color = new(1, 1, 1, 0.15f);

        for (var i = 0; i < size.x; i++)
        {
            for (var j = 0; j < size.y; j++)
            {
                var rect = GetCellPosition(new (i, j));
                DrawRectWire(rect, pos);
            }
        }

        if (cells == null) return;

        foreach (var cell in cells)
        {
            if (cell?.data == null || cell.data.bodys == null || cell.data.bodys.Count == 0) continue;

            Rect rect = GetCellPosition(cell.ID);

            foreach (var body in cell.data.bodys)
            {
                if (body == null) continue;

                Gizmos.color = Color.red;

                foreach (var edge in body.edges)
                {
                    // Edges are drawn in red, inset by twice edgeSize, and lines in green, inset
                    // by edgeSize, so the two sets sit at different distances from the cell
                    // border.
                    Vector3 start = GetWorldPositionOnEdge(rect, edge.edgeIndex, edge.start, edgeSize * 2, pos);
                    Vector3 end = GetWorldPositionOnEdge(rect, edge.edgeIndex, edge.end, edgeSize * 2, pos);

                    Gizmos.DrawLine(start, end);
                }

                Gizmos.color = Color.green;

                foreach (var line in body.lines)
                {
                    Vector3 start = GetWorldPositionOnEdge(rect, line.AEdgeIndex, line.APosition, edgeSize, pos);
                    Vector3 end = GetWorldPositionOnEdge(rect, line.BEdgeIndex, line.BPosition, edgeSize, pos);

                    Gizmos.DrawLine(start, end);
                }
            }
        }
    }

    private Vector3 GetWorldPositionOnEdge(Rect rect, int edgeIndex, int posIndex, float indent, Vector3 origin)
    {
        // Builds a point on the cell's upper side, inset by indent, and rotates it by edgeIndex.
        // posIndex 0 gives the midpoint (0, h/2 - indent), and posIndex 1 gives (w/2 - indent, h/2
        // - indent), near the corner.
        var offset = (new Vector2(0.5f * posIndex, 0.5f) * rect.size - new Vector2(posIndex * indent, indent)).RotateCW(edgeIndex);
        return origin + (Vector3)(rect.center + offset);
    }

    private void DrawRectWire(Rect rect, Vector3 origin)
    {
        var pos1 = origin + new Vector3(rect.xMin, rect.yMin, 0);
        var pos2 = origin + new Vector3(rect.xMax, rect.yMin, 0);
        var pos3 = origin + new Vector3(rect.xMax, rect.yMax, 0);
        var pos4 = origin + new Vector3(rect.xMin, rect.yMax, 0);

        Gizmos.DrawLine(pos1, pos2);
        Gizmos.DrawLine(pos2, pos3);
        Gizmos.DrawLine(pos3, pos4);
        Gizmos.DrawLine(pos4, pos1);
    }

    private void AnalyzeStageCells()
    {
        var size = cells.Size();

        for (var i = 0; i < size.x; i++)
        {
            for (var j = 0; j < size.y; j++)
            {
                // The first pass clears stageBody and stageLine left over from the previous
                // analysis and relinks data, body parts, lines and edges to their owners, so the
                // search below starts from unassigned parts.
                cell = cells[i, j];
                var data = cell.data;

                if (data == null) continue;

                data.cell = cell;

                data.bodys.ForEach(bodypart =>
                {
                    bodypart.stageBody = null;
                    bodypart.data = cell.data;

                    bodypart.lines.ForEach(linepart =>
                    {
                        linepart.stageLine = null;
                        linepart.bodyPart = bodypart;
                    });

                    bodypart.edges.ForEach(edgepart =>
                    {
                        edgepart.bodyPart = bodypart;
                    });
                });
            }
        }

        List<StageBody> bodies = new();

        for (var i = 0; i < size.x; i++)
        {
            for (var j = 0; j < size.y; j++)
            {
                cell = cells[i, j];
                var data = cell.data;

                if (data == null) continue;

                data.bodys.ForEach(bodypart =>
                {
                    // Only parts whose stageBody is still null when reached start a new body, so a
                    // part already assigned during an earlier DoSearch does not start another.
                    if (bodypart.stageBody == null)
                    {
                        var body = new StageBody();
                        bodies.Add(body);
                        bodypart.stageBody = body;

                        body.DoSearch(cells, bodypart);
                    }
                });
            }
        }

        // Drafting bodies are dropped. If any bodies remain, their rewards are queued before the
        // finish view opens, and FadeOut later spawns them.
        bodies = bodies.Where(x => x.level != StageBodyLevel.Drafting).ToList();

        if (bodies.Any())
        {
            cardsToSpawn.AddRange(bodies.SelectMany(x => x.finalMask.rewards));

            MaskFinishView.instance.FinishDragging(bodies);
        }
    }
    #endregion
}

public class StageCell
{
    public Vector2Int ID;
    public Card bodyCard;
    public CellData data;
    public CellData hiddenData;
    public CellColor color;

    /// <summary>
    /// Returns the first edge part in this cell's bodies that IsOpposite matches against origin. A
    /// cell with no data returns false with a null opposite.
    /// </summary>
    public bool TryGetOppositeEdge(CellEdgePart origin, out CellEdgePart opposite)
    {
        opposite = null;

        if (data == null) return false;

        foreach (var bodyPart in data.bodys)
        {
            foreach (var edgePart in bodyPart.edges)
            {
                if (edgePart.IsOpposite(origin))
                {
                    opposite = edgePart;
                    return true;
                }
            }
        }

        return false;
    }
}
