/*
 * Shows a backgammon roll. showDice picks the two-die or four-die path, loads the team's die
 * sprites, schedules the roll sounds and fires animator triggers, while setDieReady, setDieUsed
 * and setDieBlocked retint single dice as moves are spent. reset and showButton bring back the
 * roll button between turns. The per-die arrays are indexed 0 to 3 in parallel, so each needs four
 * entries.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class BackgammonDiceView : MonoBehaviour
{
    /// <summary>
    /// Both sprite arrays are indexed by die value minus one, so a die of 1 to 6 needs six sprites
    /// in each array.
    /// </summary>
    [BoxGroup("Refs", true,false)]
    public Sprite[] spriteDiePlayer;
    [BoxGroup("Refs")]
    public Sprite[] spriteDieComputer;
    [BoxGroup("Refs")]
    public UnityEngine.UI.Image[] diceImages;
    [BoxGroup("Refs")]
    public UnityEngine.UI.Image[] diceFlashImages;
    [BoxGroup("Refs")]
    public GameObject[] diceParents;
    [BoxGroup("Refs")]
    public GameObject rollButton;

    /// <summary>
    /// Tints for each die state, written straight onto diceImages by showDice and the setDie
    /// methods.
    /// </summary>
    [BoxGroup("Animation")]
    public Color colorReady = Colors.white(1);
    [BoxGroup("Animation")]
    public Color colorUsed = Colors.white(0.5f);
    [BoxGroup("Animation")]
    public Color colorBlocked = Colors.white(0.1f);
    [BoxGroup("Animation")]
    public float scaleTime = 1;
    /// <summary>
    /// Spacing for the roll sounds: each die's sound plays at scaleDelay times 0.5, 1.5, 2.5 and so
    /// on, so with 0.5 two dice sound at 0.25 s and 0.75 s.
    /// </summary>
    [BoxGroup("Animation")]
    public float scaleDelay = 0.5f;
    [BoxGroup("Animation")]
    public Anims.Modes scaleMode = Anims.Modes.Spring;

    public BackgammonAudioModel audioModel;

    public Animator diceViewAnimator;


    /// <summary>
    /// Hides the roll button and sends the animator ResetTrigger; hideDice sends the same trigger
    /// without touching the button.
    /// </summary>
    public void reset()
    {
        rollButton.Deactivate();

        diceViewAnimator.SetTrigger("ResetTrigger");
    }

    public IEnumerator showButton()
    {
        rollButton.Activate();
        yield return Anims.fadeIn(rollButton, 0.3f, 0, Anims.Modes.EaseInOut);
    }

    /// <summary>
    /// A die3 of zero or less, the default, selects the two-dice path; any positive die3 shows four
    /// dice, so doubles are passed as four values. All four images go back to colorReady first,
    /// including ones that stay hidden.
    /// </summary>
    public void showDice(Checker.Team team, int die1, int die2, int die3=0, int die4=0)
    {
        rollButton.Deactivate();

        for (int i=0; i<4; i++)
            diceImages[i].color = colorReady;

        if (die3 <= 0)
            showDice2(team, die1, die2);
        else
            showDice4(team, die1, die2, die3, die4);

    }

    /// <summary>
    /// Sets both faces from the team's sprite set and queues one roll sound per die before firing
    /// RollTrigger.
    /// </summary>
    public void showDice2(Checker.Team team, int die1, int die2)
    {
        diceParents[0].Activate();
        diceParents[1].Activate();

        if (team == Checker.Team.Player)
        {
            diceImages[0].sprite = spriteDiePlayer[die1-1];
            diceImages[1].sprite = spriteDiePlayer[die2-1];
            audioModel.PlayDelayed(audioModel.dieRolled, scaleDelay * 0.5f);
            audioModel.PlayDelayed(audioModel.dieRolled, scaleDelay * 1.5f);
        }
        else
        {
            diceImages[0].sprite = spriteDieComputer[die1-1];
            diceImages[1].sprite = spriteDieComputer[die2-1];
            audioModel.PlayDelayed(audioModel.dieRolledCPU, scaleDelay * 0.5f);
            audioModel.PlayDelayed(audioModel.dieRolledCPU, scaleDelay * 1.5f);

        }

        diceViewAnimator.SetTrigger("RollTrigger");
    }

    /// <summary>
    /// The team picks both the sprite set and the trigger, DoublesTrigger or CPUDoublesTrigger, and
    /// four sounds are queued one scaleDelay apart.
    /// </summary>
    public void showDice4(Checker.Team team, int die1, int die2, int die3, int die4)
    {        
        diceParents[0].Activate();
        diceParents[1].Activate();
        diceParents[2].Activate();
        diceParents[3].Activate();

        if (team == Checker.Team.Player)
        {
            diceImages[0].sprite = spriteDiePlayer[die1-1];
            diceImages[1].sprite = spriteDiePlayer[die2-1];
            diceImages[2].sprite = spriteDiePlayer[die3-1];
            diceImages[3].sprite = spriteDiePlayer[die4-1];
            diceViewAnimator.SetTrigger("DoublesTrigger");
            audioModel.PlayDelayed(audioModel.dieRolled, scaleDelay * 0.5f);
            audioModel.PlayDelayed(audioModel.dieRolled, scaleDelay * 1.5f);
            audioModel.PlayDelayed(audioModel.dieRolled, scaleDelay * 2.5f);
            audioModel.PlayDelayed(audioModel.dieRolled, scaleDelay * 3.5f);
            // Only the player's doubles also play dieRolledDouble, at once rather than delayed.
            audioModel.Play(audioModel.dieRolledDouble);

        }
        else
        {
            diceImages[0].sprite = spriteDieComputer[die1-1];
            diceImages[1].sprite = spriteDieComputer[die2-1];
            diceImages[2].sprite = spriteDieComputer[die3-1];
            diceImages[3].sprite = spriteDieComputer[die4-1];
            diceViewAnimator.SetTrigger("CPUDoublesTrigger");
            audioModel.PlayDelayed(audioModel.dieRolledCPU, scaleDelay * 0.5f);
            audioModel.PlayDelayed(audioModel.dieRolledCPU, scaleDelay * 1.5f);
            audioModel.PlayDelayed(audioModel.dieRolledCPU, scaleDelay * 2.5f);
            audioModel.PlayDelayed(audioModel.dieRolledCPU, scaleDelay * 3.5f);

        }
    }

    public void setDieReady(int which)
    { 
        diceImages[which].color = colorReady;
    }
    public void setDieUsed(int which)
    {
        diceImages[which].color = colorUsed;
    }
    public void setDieBlocked(int which)
    {
        diceImages[which].color = colorBlocked;
        // DiceIndex is set before BlockTrigger so the block animation can read which die it
        // targets.
        diceViewAnimator.SetInteger("DiceIndex", which);
        diceViewAnimator.SetTrigger("BlockTrigger");
    }

    public void hideDice()
    {
        diceViewAnimator.SetTrigger("ResetTrigger");
    }


    /// <summary>
    /// Returns the world position of the die's parent object rather than of its image.
    /// </summary>
    public Vector3 getDiePos(int which) { return diceParents[which].transform.position; }

}
