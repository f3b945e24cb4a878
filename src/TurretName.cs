/*
 * Gives each turret in the scene a sequential identifier by sorting all TurretName objects by the
 * viewID of their first child PhotonView. The first instance needing an identifier numbers every
 * turret at once. Clients with the same set of views therefore derive the same mapping.
 */
using System.Linq;
using UnityEngine;

public class TurretName : Photon.PunBehaviour
{
    public int Identifier
    {
        get
        {
            // Reading the identifier triggers numbering if it has not happened yet.
            Init();
            return identifier;
        }
        set
        {
            identifier = value;
        }
    }

    private int identifier = -1;

    private void Awake()
    {
        Init();
        if(identifier == -1)
        {
            Debug.LogError("Turret with identifier = -1");
        }
    }

    private void Init()
    {
        if (identifier != -1)
        {
            return;
        }

        int count = 0;

        TurretName[] names = GameObject.FindObjectsOfType<TurretName>();
        // Views 12, 5 and 30 get identifiers 1, 0 and 2. The setter skips Init, so assigning does
        // not start numbering again.
        foreach (TurretName name in names.OrderBy(n => n.GetComponentInChildren<PhotonView>().viewID))
        {
            name.Identifier = count;
            count++;
        }
    }
}
