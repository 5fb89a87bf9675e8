using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test for each thing a player does, played from the start through the example's scene.
/// </summary>
public class PlayTests
{
    /// <summary>
    /// Space starts the game, and 3.5 seconds outlasts the spawning: the first card is out by 0.6
    /// seconds and the other four by 3.1.
    /// </summary>
    private const string start = "key Space\nwait 3.5";

    [Fact]
    public void AnyKeyStartsTheGameAndSpawnsTheCardsOneByOne()
    {
        // The click is a key too: it starts the game, but the book button heard it before the start.
        var output = Game.Play("over BookButton", "down", "up", "wait 0.6");

        Assert.Equal(0, Game.Find<CanvasGroup>("BookView").alpha);
        Assert.Equal(20, Game.Find<Transform>("Title").position.y, 3);
        // Lines starting with "+" name spawned objects, so after 0.6 seconds only the first card
        // is out.
        Assert.Equal(new[] { "+ SunLeft(Clone)" }, output.Split('\n').Where(x => x.StartsWith("+")));

        output = Game.More("wait 2.5");

        Assert.Equal(new[] { "+ SunRight(Clone)", "+ MoonLeft(Clone)", "+ MoonRight(Clone)", "+ RedMask(Clone)" }, output.Split('\n').Where(x => x.StartsWith("+")));
    }

    [Fact]
    public void RAfterTheStartReloadsTheScene()
    {
        Game.Play(start);
        var stage = Stage.instance;

        Game.More("key R", "wait 0.5");

        // A new Stage instance shows the scene was reloaded, not merely reset.
        Assert.NotSame(stage, Stage.instance);
        Assert.False(Stage.instance.gameStarted);
        Assert.Empty(Stage.instance.cards);
        Assert.Equal(0, Game.Find<Transform>("Title").position.y);
    }

    [Fact]
    public void CardTintsLiftsTurnsStaysInsideAndSnaps()
    {
        // While the cards still spawn, dragging is off, so a pressed card stays pressed.
        Game.Play("key Space", "wait 0.6", "over SunLeft(Clone)", "wait 0.5");
        var card = Game.Find<Card>("SunLeft(Clone)");
        Game.Same(new Color(1, 1, 1), Game.Block("SunLeft(Clone)").GetColor("_EdgeColor"));

        Game.More("down", "wait 1");
        Assert.Equal(CardState.Pressed, card.state);
        Game.Same(new Color(0.5f, 0.5f, 1), Game.Block("SunLeft(Clone)").GetColor("_EdgeColor"));

        // The mouse moves the card past the right edge, and "scroll 1" turns it sideways.
        var output = Game.More("up", "wait 2", "down", "wait 0.1", "mouse 1280 378", "scroll 1", "wait 1");
        Assert.Contains("sound paper_fetch", output);
        Assert.Equal(CardState.Drag, card.state);
        Assert.Equal(1.05f, card.transform.localScale.x, 0.005f);
        // The dragged card's sorting order is twice the card count.
        Assert.Equal(Stage.instance.cards.Count * 2, card.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.True(card.isHorizontal);
        // Turned sideways, half its length of 9 stays inside the map's right edge at 15.
        Assert.Equal(10.5f, card.transform.position.x, 2);

        output = Game.More("up", "wait 1");
        Assert.Contains("sound paper_drop", output);
        // On the 30 by 20 grid, cell (25, 10) sits at 25 - 14.5 = 10.5 and 10 - 9.5 = 0.5 in the
        // world.
        Assert.Equal(new Vector2Int(25, 10), card.position);
        Assert.Equal(new Vector2(10.5f, 0.5f), (Vector2)card.transform.position);
    }

    [Fact]
    public void HiddenCellWaitsForItsMaskCardAndAMixedBodyIsAvailable()
    {
        // Game.Drag takes grid cells, and the Moon alone leaves the hidden cell open, so nothing
        // finishes yet.
        var output = Game.Play(start, Game.Drag("MoonRight(Clone)", 11, 6));
        Assert.DoesNotContain("FinishLabel", output);

        output = Game.More(Game.Drag("RedMask(Clone)", 11, 6), "wait 1");

        Assert.Contains("FinishLabel: Something like a mask", output);
        Assert.Contains("FinishTitle: ???", output);
    }

    [Fact]
    public void FinishViewDissolvesTheCardsAndShowsEachBodyInTurn()
    {
        Game.Play(start, Game.Drag("MoonRight(Clone)", 11, 15));
        var cards = new[] { Game.Find<Card>("MoonLeft(Clone)"), Game.Find<Card>("MoonRight(Clone)") };

        var output = Game.More(Game.Drag("RedMask(Clone)", 11, 15), "wait 6");

        Assert.Contains("FinishLabel: A whole mask\nFinishTitle: Moon\n", output);
        // After 6 seconds both Moon halves have dissolved to 1.2, and lines starting with "-" show
        // them removed.
        Assert.All(cards, x => Assert.Equal(1.2f, x.disapearProgress));
        Assert.Contains("- MoonLeft(Clone)\n- MoonRight(Clone)\n", output);

        output = Game.More("button MaskFinishView ClickNext", "wait 3");

        Assert.Equal(0, Game.Find<CanvasGroup>("MaskFinishView").alpha);
        Assert.Contains("+ Lefts(Clone)", output);

        // Rights beside Lefts closes a Moon and a Sun at once: the Sun waits behind the Moon.
        Game.More("wait 1", Game.Drag("Rights(Clone)", 11, 10));
        // activeParts is private, so it is read by reflection: two entries mean both bodies are
        // queued, in order.
        var waiting = (List<MaskPart>)typeof(CombiledMask).GetField("activeParts", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Game.Find<CombiledMask>("ui_WaitingBodies"));
        Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 0) }, waiting.Select(x => x.GetComponent<Image>().material.GetVector("_ID")));

        output = Game.More("wait 6", "button MaskFinishView ClickNext", "wait 2");
        Assert.Contains("FinishTitle: Sun", output);

        output = Game.More("button MaskFinishView ClickNext", "wait 4");
        // Once the Sun has been shown, the rewards of both bodies are spawned in this order.
        Assert.EndsWith("+ Lefts(Clone)\n+ Rights(Clone)\n+ SunLeft(Clone)\n+ SunRight(Clone)\n", output);
    }

    [Fact]
    public void DealtRewardsThatCloseABodyAreRevealedWithDraggingOff()
    {
        Game.Play(start, Game.Drag("SunRight(Clone)", 11, 14), Game.Drag("MoonLeft(Clone)", 20, 15), Game.Drag("MoonRight(Clone)", 25, 15), Game.Drag("RedMask(Clone)", 25, 15), "wait 6");

        // The Moon's reward Lefts is dealt with its Sun half beside SunRight's.
        var output = Game.More("button MaskFinishView ClickNext", "wait 3", "over SunLeft(Clone)", "down", "wait 0.5");

        Assert.Contains("FinishTitle: Sun", output);
        Assert.DoesNotContain("sound paper_fetch", output);
    }

    [Fact]
    public void BookShowsEachMaskByItsBestLevelAndTurnsRound()
    {
        Game.Play(start, Game.Drag("SunRight(Clone)", 11, 6), "wait 6", "button MaskFinishView ClickNext", "wait 3");
        var image = Game.Find<Image>("BookImage");

        Game.More("over BookButton", "down", "up", "wait 1");
        Assert.Equal(1, Game.Find<CanvasGroup>("BookView").alpha);
        Assert.Equal("Sun_full", image.sprite.name);

        var output = Game.More("button BookView MoveNext -1", "wait 1.1");
        // Turning back from the first page wraps round to the last.
        Assert.Contains("BookNumber: 2/2\nBookTitle: ???\n", output);
        Assert.Equal("unknown_mask", image.sprite.name);

        output = Game.More("button BookView MoveNext 1", "wait 1.1", "button BookView Close", "wait 1", "button BookView MoveNext 1", "wait 1.1");
        // Only one page turn is printed: after Close, MoveNext neither turns the book nor shows
        // it.
        Assert.Equal("BookNumber: 1/2\nBookTitle: Sun\nBookInspiration: A face that the morning lends to the day.\n", output);
        Assert.Equal(0, Game.Find<CanvasGroup>("BookView").alpha);
    }

    [Fact]
    public void LightCameraRenderersAndGizmosFollowTheScene()
    {
        Game.Play(start);
        var intensities = new HashSet<float>();
        for (var i = 0; i < 20; i++)
        {
            Game.More("wait 0.25");
            intensities.Add(Game.Find<UnityEngine.Rendering.Universal.Light2D>("Light").intensity);
        }
        // Twenty samples a quarter second apart must differ at least once and stay within 0.9 to
        // 1.1.
        Assert.True(intensities.Count > 1);
        Assert.All(intensities, x => Assert.InRange(x, 0.9f, 1.1f));

        Game.More("mouse 1280 720", "wait 0.1");
        // With the mouse in the corner, the camera leans only slightly toward it.
        Assert.InRange(Game.Find<Transform>("Main Camera").position.x, 0.05f, 0.1f);

        Assert.Equal(2, Game.Block("Title").GetFloat("_SortingOrder"), 3);
        Assert.Equal("red_mask", Game.Block("RedMask(Clone)").GetTexture("_MaskTexture").name);

        // The grid, then the edge and the line of the three cells that show a mask part.
        Assert.Equal(30 * 20 * 4, Gizmos.lines.Count(x => x.color.a < 0.5f));
        Assert.Equal(3, Gizmos.lines.Count(x => x.color.Equals(Color.red)));
        Assert.Equal(3, Gizmos.lines.Count(x => x.color.Equals(Color.green)));
    }
}
