/*
 * A component whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class SpendBoosterOnFirstAction : MonoBehaviour {

    void Start () {
		
	}

	void Update () {
		
	}
}
