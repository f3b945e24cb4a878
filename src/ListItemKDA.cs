/*
 * Fills one scoreboard row with a player's name, score, kills, deaths and assists, and tints all
 * five texts with one of three colours. HideValues makes the texts fully transparent without
 * clearing them, and the next UpdateEntity restores a visible colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemKDA : MonoBehaviour {

    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text scoreText;
    [SerializeField]
    private Text killsText;
    [SerializeField]
    private Text deathText;
    [SerializeField]
    private Text assistsText;

    [SerializeField]
    private Color myColor;
    [SerializeField]
    private Color allyColor;
    [SerializeField]
    private Color enemyColor;


    public void HideValues() {
        nameText.color = new Color(0, 0, 0, 0);
        scoreText.color = new Color(0, 0, 0, 0);
        killsText.color = new Color(0, 0, 0, 0);
        deathText.color = new Color(0, 0, 0, 0);
        assistsText.color = new Color(0, 0, 0, 0);
    }

    public void UpdateEntity(string name, int score, int kills, int deaths, int assists, bool isMine, bool isEnemy) {
        nameText.text = name;
        scoreText.text = score.ToString();
        killsText.text = kills.ToString();
        deathText.text = deaths.ToString();
        assistsText.text = assists.ToString();

        // isMine wins over isEnemy, so a row flagged both uses myColor. A row with neither flag
        // counts as an ally.
        if (isMine) {
            nameText.color = myColor;
            scoreText.color = myColor;
            killsText.color = myColor;
            deathText.color = myColor;
            assistsText.color = myColor;
        }
        else if (isEnemy) {
            nameText.color = enemyColor;
            scoreText.color = enemyColor;
            killsText.color = enemyColor;
            deathText.color = enemyColor;
            assistsText.color = enemyColor;
        }
        else {
            nameText.color = allyColor;
            scoreText.color = allyColor;
            killsText.color = allyColor;
            deathText.color = allyColor;
            assistsText.color = allyColor;
        }
    }
}
