/*
 * Moves this object up and down 0.6 world units forever, using a linear ping-pong iTween that is
 * started once in Start.
 */
using UnityEngine;
using System.Collections;

public class BounceArrow : MonoBehaviour
{
	void Start()
	{
		Hashtable ht = new Hashtable();
		ht.Add("amount", new Vector3(0, 0.6f, 0));
		ht.Add("space", Space.World);
		ht.Add("time", 0.5f);
		ht.Add("loopType", iTween.LoopType.pingPong);
		ht.Add("easeType", iTween.EaseType.linear);
		
		iTween.MoveBy(gameObject, ht);
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
