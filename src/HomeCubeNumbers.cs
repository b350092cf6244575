/*
 * Gives a cube face a random number and matching colors on Awake; setRandomValue can be called
 * again to reroll it. Two weightings exist: a threes style built on 1, 2, 3 and doubled threes,
 * and a powers-of-two style.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeCubeNumbers : MonoBehaviour
{
    int faceValue;
    public Text faceLabel;
    public Image background;

    public bool useThreeStyle = true;

    // Start is called before the first frame update
    void Awake()
    {
        setRandomValue();
    }

    public void setRandomValue()
    {
        Color colorBG;
        Color colorFG;
        if (useThreeStyle)
        {
            // Threes style: 0-29 gives 1, 30-59 gives 2, 60-89 gives 3, and 90-99 a doubled three.
            int choice = Random.Range(0, 100);
            if (choice < 30)
            {
                colorBG = Colors.lighter(Colors.blue(1f));
                colorFG = Colors.white(1f);
                faceValue = 1;
            }
            else if (choice < 60)
            {
                colorBG = Colors.lighter(Colors.orange(1f));
                colorFG = Colors.white(1f);
                faceValue = 2;
            }
            else if (choice < 90)
            {
                faceValue = 3;
                colorBG = Colors.white(1f);
                colorFG = Colors.gray(1f);
            }
            else
            {
                int decimation = Random.Range(0, 10);
                // 3 shifted left by 0 to 9: 3, 6, 12 up to 1536; e.g. 4 gives 48.
                faceValue = 3 * (1 << decimation);
                colorBG = Colors.white(1f);
                colorFG = Colors.gray(1f);
            }
        }
        else
        {
            // Powers style: 60% show 2, 30% show 4, 10% a larger power of two.
            int choice = Random.Range(0, 100);
            if (choice < 60)
            {
                colorBG = Colors.white(1f);
                colorFG = Colors.gray(1f);
                faceValue = 2;
            }
            else if (choice < 90)
            {
                colorBG = Colors.lighter(Colors.orange(1f));
                colorFG = Colors.white(1f);
                faceValue = 4;
            }
            else
            {
                int decimation = Random.Range(0, 10);

                // Addition binds tighter than the shift, so this is 1 << (2 + decimation): 4 for 0
                // up to 2048 for 9.
                faceValue = 1 << 2 + decimation;

                colorBG = Colors.random(1f);
                colorFG = Colors.white(1f);
            }
        }

        background.color = colorBG;
        faceLabel.color = colorFG;
        faceLabel.text = faceValue.ToString();
    }
}
