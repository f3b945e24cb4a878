/*
 * Enables one randomly chosen backdrop image at start and disables the rest. Random.Range with int
 * bounds excludes the maximum, so any index from 0 to Count-1 can be picked, and an empty list
 * changes nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIViewBackdrop : MonoBehaviour
{
    [SerializeField]
    private List<Image> backdrops = null;

    private void Start()
    {
        int selected = UnityEngine.Random.Range(0, this.backdrops.Count);

        for (int i = 0; i < this.backdrops.Count; i++)
        {
            if (i == selected)
            {
                this.backdrops[i].enabled = true;
            }
            else
            {
                this.backdrops[i].enabled = false;
            }
        }
    }
}
