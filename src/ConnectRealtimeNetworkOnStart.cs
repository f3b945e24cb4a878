/*
 * Starts the realtime network through RealtimeNetworkManager once, when this object starts.
 */
using UnityEngine;

public class ConnectRealtimeNetworkOnStart : MonoBehaviour
{
    void Start()
    {
        RealtimeNetworkManager.Instance.StartRealtimeNetwork();
    }
}
