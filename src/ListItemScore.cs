using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ListItemScore : MonoBehaviour {

    [SerializeField]
    private Text numText;

    [SerializeField]
    private Text nameText;

    [SerializeField]
    private Text scoreText;

    [SerializeField]
    private Color myColor;

    [SerializeField]
    private Color allyColor;

    [SerializeField]
    private Color enemyColor;

    [SerializeField]
    private Color tweenColor;
    
    public void HideValues()
    {
        // Zero alpha makes the name and score invisible while the text stays in place;
        // UpdateEntity restores a colour. A running highlight would undo it, so it stops here.
        nameText.DOKill();
        scoreText.DOKill();
        nameText.color = new Color(0, 0, 0, 0);
        scoreText.color = new Color(0, 0, 0, 0);
    }

    public void UpdateEntity(string name, int score, bool isMine, bool isEnemy)
    {
        nameText.text = name;
        scoreText.text = score.ToString();
        // A reused row's highlight stops first, so loops never pile up or override another colour.
        numText.DOKill();
        nameText.DOKill();
        scoreText.DOKill();

        if (isMine)
        {
            nameText.color = myColor;
            scoreText.color = myColor;

            // Loops of -1 repeat forever in Yoyo mode, so the colour swings between myColor and
            // tweenColor every 0.8 s until the next UpdateEntity or HideValues kills the tween.
            numText.DOColor(tweenColor, 0.8f).SetLoops(-1, LoopType.Yoyo);
            nameText.DOColor(tweenColor, 0.8f).SetLoops(-1, LoopType.Yoyo);
            scoreText.DOColor(tweenColor, 0.8f).SetLoops(-1, LoopType.Yoyo);
        }
        else if (isEnemy)
        {
            nameText.color = enemyColor;
            scoreText.color = enemyColor;
        }
        else
        {
            nameText.color = allyColor;
            scoreText.color = allyColor;
        }
    }
}
