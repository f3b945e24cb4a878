/*
 * Fills one kill-feed entry: killer and victim names, each tinted as the local player, an ally or
 * an enemy, and an icon for how the kill was made. The sprite list is read by position, so it
 * needs at least five entries in the order used below.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ListItemKillFeed : ListItemFeed {

    [SerializeField]
    private Text killerText;
    [SerializeField]
    private Image methodImage;
    [SerializeField]
    private Text victimText;

    [SerializeField]
    private Color myColor;
    [SerializeField]
    private Color allyColor;
    [SerializeField]
    private Color enemyColor;

    [SerializeField]
    private List<Sprite> killMethodImageList;



    public void SetFeed(string killerName, string victimName, AttackMethod attackMethod, 
        bool isKillerMine, bool isKillerAlly, bool isVictimMine, bool isVictimAlly) {

        killerText.text = killerName;
        // Mine wins over ally, and a name flagged neither is shown as an enemy.
        if (isKillerMine) {
            killerText.color = myColor;
        }
        else if (isKillerAlly) {
            killerText.color = allyColor;
        }
        else {
            killerText.color = enemyColor;
        }

        victimText.text = victimName;
        if (isVictimMine) {
            victimText.color = myColor;
        }
        else if (isVictimAlly) {
            victimText.color = allyColor;
        }
        else {
            victimText.color = enemyColor;
        }

        // TURRET, MINE, EXPLOSION and FALL take sprites 4 down to 1, and any other method uses
        // sprite 0.
        switch (attackMethod){
            case AttackMethod.TURRET : {
                methodImage.sprite = killMethodImageList[4];
            }
            break;
            case AttackMethod.MINE: {
                methodImage.sprite = killMethodImageList[3];
            }
            break;
            case AttackMethod.EXPLOSION: {
                methodImage.sprite = killMethodImageList[2];
            }
            break;
            case AttackMethod.FALL: {
                methodImage.sprite = killMethodImageList[1];
            }
            break;
            default: {
                methodImage.sprite = killMethodImageList[0];
            }
            break;
        }

    }
}
