/*
 * A test harness asks the BossAnimationLoader on the same GameObject to load the Gargamel
 * animation, then plays one of six boss animation calls, chosen at random, every two seconds.
 * Awake caches the loader and Start sends the request. The load callback starts the endless loop
 * only if a controller actually arrived. Warning 0162 (unreachable code) is turned off for this
 * file.
 */
#pragma warning disable 0162
using System.Collections;
using UnityEngine;

// This class is to run the boss animations for testing.
// Right now it just plays animations randomly for the Gargamel animation.
public class BossAnimationTestRunner : MonoBehaviour
{
    BossAnimationController bossAnim;
    BossAnimationLoader bossLoader;

	void Awake () 
    {
        // Both Awake and Start check for the component, so a missing loader is logged and no load
        // is ever requested.
        bossLoader = GetComponent<BossAnimationLoader>();
        if(bossLoader == null)
        {
            Debug.LogError(Time.frameCount + " Awake cannot find bossLoader!");
        }
	}

	void Start () 
    {
        if (bossLoader == null)
        {
            Debug.LogError(Time.frameCount + " Awake cannot find bossLoader!");
            return;
        }

		// HandleAnimLoaded receives either the new controller or null, since the loader reports
		// every failure with a null callback.
		bossLoader.LoadBossAnimation(HandleAnimLoaded, BossAnimationLoader.Boss.Gargamel);
	}

    void HandleAnimLoaded(BossAnimationController obj)
    {
        bossAnim = obj;

        if(bossAnim == null)
        {
            Debug.LogError(Time.frameCount + " HandleAnimLoaded got a null animation.");
            return;
        }

        StartCoroutine(PlayRandomBossAnimationRoutine());
    }

    IEnumerator PlayRandomBossAnimationRoutine()
    {
        // The loop never ends by itself. It stops only when the coroutine is stopped or this
        // object is disabled or destroyed.
        while(true)
        {
            yield return new WaitForSeconds(2.0f);
            PlayRandomBossAnimation();
        }
    }

    void PlayRandomBossAnimation()
    {
        if(bossAnim == null)
        {
            Debug.LogError(Time.frameCount + " HandleAnimLoaded got a null animation.");
            return;
        }

        // Integer Random.Range leaves out its upper bound, so the result is 0 to 5, and each value
        // matches exactly one case below.
        int randomInt = Random.Range(0, 6);
        switch(randomInt)
        {
            case 0:
                {
                    bossAnim.Cast();
                    break;
                }
            case 1:
                {
                    bossAnim.Die();
                    break;
                }
            case 2:
                {
                    bossAnim.GetHit();
                    break;
                }
            case 3:
                {
                    bossAnim.Intro();
                    break;
                }
            case 4:
                {
                    bossAnim.LowHealth();
                    break;
                }
            case 5:
                {
                    bossAnim.RaiseBubbles();
                    break;
                }
        }
    }
}
