/*
 * Drives the screen shown when one or more mask bodies are completed on the stage. FinishDragging
 * records each body's progress with BookView, shows the first body and lists the rest as waiting,
 * then plays FadeIn, which dissolves and destroys the cards those bodies were built from.
 * ClickNext either cross-fades to the next queued body or, when none remain, runs FadeOut. FadeOut
 * lays the last mask on the desk and asks the Stage to spawn its queued rewards, and the Stage
 * turns dragging back on after that spawn.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MaskFinishView : MonoBehaviour
{
    private List<StageBody> bodiesToFinish = new List<StageBody>();
    private StageBody currentBody;

    public static MaskFinishView instance { get; private set; }

    [SerializeField]
    private CombiledMask desk, desk_Shadow, ui_MainBody, ui_MainBody_Light, ui_WaitingBodies, UI_WaitingBodies_Light;

    [SerializeField]
    private CanvasGroup finishView, finishView_Labels, mask_Desk, mask_UI_Main, mask_UI_Light, mask_UI_WaitingBodies;

    [SerializeField]
    private string finishText_Available, finishText_EyeMatched, finishText_Complete;

    [SerializeField]
    private Text finishLabel, titleLabel, inspirationLabel;

    [SerializeField]
    private Transform mask_position;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Needs at least one body, since the first one is read by index. The save upgrade runs for
    /// every body before any of them is shown.
    /// </summary>
    public void FinishDragging(IEnumerable<StageBody> bodies)
    {
        bodiesToFinish = bodies.ToList();

        bodiesToFinish.ForEach(x => BookView.instance.UpgradeSave(x.finalMask, x.level));

        currentBody = bodiesToFinish[0];
        bodiesToFinish.RemoveAt(0);

        SetMasks(currentBody);

        if (bodiesToFinish.Count > 0)
        {
            ui_WaitingBodies.SetMultipleMaskBody(bodiesToFinish);
            UI_WaitingBodies_Light.SetMultipleMaskBody(bodiesToFinish);
        }

        SetTexts(currentBody);

        StartCoroutine(FadeIn());

        Stage.instance.enableDragging = false;
    }

    private void SetMasks(StageBody body)
    {
        desk.SetMaskBody(body);
        desk_Shadow.SetMaskBody(body);
        ui_MainBody.SetMaskBody(body);
        ui_MainBody_Light.SetMaskBody(body);
    }

    private void SetTexts(StageBody body)
    {
        finishLabel.text = currentBody.level switch
        {
            StageBodyLevel.Available => finishText_Available,
            StageBodyLevel.EyeMatched => finishText_EyeMatched,
            StageBodyLevel.Complete => finishText_Complete,
            _ => throw new System.Exception($"Invalid stage body level {currentBody.level}")
        };

        // These comparisons depend on Available, EyeMatched and Complete comparing in that order,
        // so an EyeMatched body shows its title but hides its inspiration.
        titleLabel.text = currentBody.level > StageBodyLevel.Available ? currentBody.finalMask.title : "???";
        inspirationLabel.text = currentBody.level > StageBodyLevel.EyeMatched ? currentBody.finalMask.inspiration : "????";
    }

    public void ClickNext()
    {
        if (bodiesToFinish.Count > 0)
        {
            //Next
            StartCoroutine(FadeCross());
        }
        else
        {
            //Finish
            StartCoroutine(FadeOut());
        }
    }

    /// <summary>
    /// Each DoFor stage animates one step with its progress t. The masks appear, the cards fade,
    /// the view fades in while the main mask turns to its final rotation and travels to
    /// mask_position, and then the labels replace the light overlay.
    /// </summary>
    private IEnumerator FadeIn()
    {
        finishView.blocksRaycasts = true;
        finishView.alpha = 0;
        finishView_Labels.alpha = 0;
        mask_Desk.alpha = 0;
        mask_UI_Main.alpha = 0;
        mask_UI_Light.alpha = 0;
        mask_UI_WaitingBodies.alpha = 0;
        finishView.interactable = false;

        yield return new DoFor(1.5f, t => {
            mask_UI_Main.alpha = t;
            mask_UI_Light.alpha = t;
            if (bodiesToFinish.Count > 0)
            {
                mask_UI_WaitingBodies.alpha = t;
            }
        });

        // Gathers the cards of the shown body and of every waiting body. ToHashSet drops a card
        // shared by several bodies, so it is animated and destroyed only once.
        var cards = currentBody.bodyCards.Concat(bodiesToFinish.SelectMany(x => x.bodyCards)).ToHashSet().ToList();

        yield return new DoFor(1.5f, t =>
        {
            // Remaps progress onto -0.1 to 1.2, so disapearProgress runs past both 0 and 1; for
            // example t = 0.5 gives 0.55.
            t = Mathf.Lerp(-0.1f, 1.2f, t);

            for (var i = 0; i < cards.Count; i++)
            {
                cards[i].disapearProgress = t;
            }
        });

        var startPos = ui_MainBody.transform.position;

        yield return new DoFor(1.5f, t => {
            finishView.alpha = t;
            ui_MainBody.transform.eulerAngles = new Vector3(0, 0, Mathf.LerpAngle(0, currentBody.finalRotation * 90, t));

            // Cubic ease-in-out applies to the movement only, while the fade and rotation above
            // use the raw t. For example, t = 0.25 gives 0.0625 and t = 0.75 gives 0.9375.
            t = t < 0.5f ? 4 * t * t * t : 1 - Mathf.Pow(-2 * t + 2, 3) * 0.5f;
            ui_MainBody.transform.position = Vector3.Lerp(startPos, mask_position.position, t);
        });

        // Cards are destroyed after they have faded and before FadeOut spawns the rewards, so
        // Stage.cards no longer holds them when the grid is printed again.
        for (var i = 0; i < cards.Count; i++)
        {
            Stage.instance.DestroyCard(cards[i]);
        }

        yield return new DoFor(0.5f, t =>
        {
            finishView_Labels.alpha = t;
            mask_UI_Light.alpha = 1 - t;
        });

        mask_UI_WaitingBodies.alpha = 0;
        finishView.interactable = true;

        yield return null;
    }

    private IEnumerator FadeOut()
    {
        finishView.interactable = false;

        yield return new DoFor(0.5f, t =>
        {
            finishView_Labels.alpha = 1 - t;
            mask_UI_Main.alpha = 1 - t;
            mask_UI_Light.alpha = t;
        });

        // Sets the desk copy to the main mask's final pose, offset down-left by 0.02. The shadow
        // then sits 0.02 back up-right, exactly at the main mask's position.
        mask_Desk.transform.eulerAngles = new Vector3(0, 0, currentBody.finalRotation * 90);
        desk_Shadow.transform.eulerAngles = new Vector3(0, 0, currentBody.finalRotation * 90);
        mask_Desk.transform.position = ui_MainBody.transform.position + new Vector3(-0.02f, -0.02f, 0);
        desk_Shadow.transform.position = mask_Desk.transform.position + new Vector3(0.02f, 0.02f, 0);

        yield return new DoFor(0.5f, t =>
        {
            finishView.alpha = 1 - t;
            mask_Desk.alpha = t;
        });

        yield return new DoFor(1, t =>
        {
            mask_UI_Light.alpha = 1 - t;
        });

        // Spawns the rewards that AnalyzeStageCells queued in cardsToSpawn. Raycasts are released
        // only after the desk mask has faded in.
        Stage.instance.StartSpawnCards();
        finishView.blocksRaycasts = false;

        yield return null;
    }

    private IEnumerator FadeCross()
    {
        finishView.interactable = false;

        yield return new DoFor(0.5f, t =>
        {
            finishView_Labels.alpha = 1 - t;
            mask_UI_Main.alpha = 1 - t;
        });

        // Swaps in the next body while the main mask is hidden and puts it straight into its end
        // pose, because FadeIn's travel is not replayed.
        currentBody = bodiesToFinish[0];
        bodiesToFinish.RemoveAt(0);
        SetMasks(currentBody);
        SetTexts(currentBody);

        ui_MainBody.transform.position = mask_position.position;
        ui_MainBody.transform.eulerAngles = new Vector3(0, 0, currentBody.finalRotation * 90);

        yield return new DoFor(0.5f, t =>
        {
            finishView_Labels.alpha = t;
            mask_UI_Main.alpha = t;
        });

        finishView.interactable = true;

        yield return null;
    }
}
