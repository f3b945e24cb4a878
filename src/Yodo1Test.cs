/*
 * A component whose Start and Update hooks run no code.
 */
using UnityEngine; 

public class Yodo1Test : MonoBehaviour {

	private bool isTimes;

	// Use this for initialization
	void Start () {
	
    }

	// Update is called once per frame
	void Update () {
    }
}
