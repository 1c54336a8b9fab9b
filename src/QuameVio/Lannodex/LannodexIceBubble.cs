/*
 * Ice bubble whose colour stays hidden until a neighbour is popped by colour; it then takes that
 * colour and passes it to adjacent ice bubbles in a timed cascade. OnBubblePopped filters pops
 * down to the six surrounding cells and hands them to OnAdjacentBubblePopped, which starts
 * ChainMe. ChainMe picks a single colour, spreads it to neighbours with an added m_shiftDelay, and
 * starts ScheduleShift, which waits out the delay and then applies the colour with an effect and
 * sound. Throwing any super bubble while this bubble is unrevealed sets Muffle, and a muffled
 * shift resets the bubble instead of revealing it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex.Bubbles;

namespace QuameVio.Lannodex {
  public class LannodexIceBubble : ColoredBubble,IHandleBubblePop,IHandleBubbleThrown,IHandleTurnStart {

    [SerializeField]
    private GameObject m_artPrefab;

    [SerializeField]
    private GameObject m_shiftEffectPrefab;

    [SerializeField]
    private float m_shiftDelay;
    
    [SerializeField]
    private AudioClip m_revealSFX;
    
    private VectorHex[] neighborIndices =  new VectorHex[] {new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex(), new VectorHex()};
    private bool isRevealed;


    /// <summary>
    /// Delay of this bubble in the current cascade; -1 means it is not part of one yet.
    /// </summary>
    private float myDelay = -1f;
    private BubbleColorMask m_lastThrownColor;
 
    public LannodexIceBubble() {
    }

    private BubbleColorMask PotentialMask { get; set; }
    private bool Muffle { get; set; }

    public bool RevealedThisTurn { get; private set; }
    public override void OnSpawn()
    {
      PotentialMask = BubbleColorMask.NoneMask;
      isRevealed = false;
      myDelay = -1f;
      Muffle = false;
      SetArt(m_artPrefab, artPlacement);
      base.OnSpawn();
    }

    public void OnBubblePopped(IBubble bubble) {
      if (bubble == this) {
        return;
      }

      if (!isPoppable) {
        return;
      }

      Position.GetNeighborsNonAlloc(neighborIndices);
      foreach (VectorHex vectorHex in neighborIndices) {
        if (bubble.col == vectorHex.col && bubble.row == vectorHex.row) {
          OnAdjacentBubblePopped(bubble);
          break;
       }
     }
    }
    
    public void OnBubblePopEnded(IBubble bubble)
    {
        // Clears the muffled state once a pop has ended, so the next cascade starts fresh.
        if (Muffle)
        {
            Muffle = false;
            PotentialMask = BubbleColorMask.NoneMask;
            isRevealed = false;
        }
    }

    public void OnBubbleThrown(IBubble bubble)
    {
        
        BaseSuperBubble super = bubble as BaseSuperBubble;
        if (super != null)
        {
            if(!isRevealed)
            Muffle = true;
        }

        m_lastThrownColor = bubble.bubbleColorMask;
    }

    public IEnumerator ChainMe(BubbleColorMask mask,float delay =0f) {

      //First check if this is on the cascade 
      if (myDelay < 0 || myDelay > delay) {
        //If it is the first bubble then check for two colors here

        if (!mask.IsSingleColor()) {
          
          // Narrows a mixed mask to the last thrown colour: red|blue with red last thrown gives
          // red. If the overlap is not exactly one colour, the chain stops.
          BubbleColorMask singleColor = m_lastThrownColor & mask; //We get the color as the last thrown bubble

          if (singleColor.IsSingleColor()) {
            
            mask = singleColor ;
          }
          else
          {
            LogIt.Error(this,"LannodexIceBubble does not know which color to pick out of " +  mask );
            
            yield break;
          }
         
        }
        
        
        
        if (!mask.IsSingleColor()) {
          
          LogIt.Error(this,"LannodexIceBubble does not know how to chain mask " + mask );
          
          yield break;
        }
        PotentialMask = mask;
        myDelay = delay;
        Position.GetNeighborsNonAlloc(neighborIndices);

        for (int i = 0; i < neighborIndices.Length; i++) {
          LannodexIceBubble n =
            board.GetCell(neighborIndices[i].col, neighborIndices[i].row, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT) as LannodexIceBubble;
          if (n !=null) {
            // An unmuffled bubble lifts the muffle on each neighbour it spreads to.
            if(!Muffle)
              n.Muffle = false;
            StartCoroutine(n.ChainMe(mask,delay + m_shiftDelay));
          }
        }
      }
      
      if(!isRevealed)
      { RevealedThisTurn = true;
        isRevealed = true;
        StartCoroutine(ScheduleShift());
      }
      
      yield return null;
    }

    protected IEnumerator ScheduleShift() {

     
      // Registers with the board's special actions while the delayed shift is pending; the entry
      // is removed again once the colour is applied.
      if (PotentialMask != 0 && !Muffle) {
        MivilinBoard mivilinBoard = board as MivilinBoard;
        if(mivilinBoard != null)
        mivilinBoard.specialBubbleActions.Add(this);
      }
      while (myDelay > 0) {
        myDelay -= Time.deltaTime;
        yield return new WaitForEndOfFrame();
      }

      if (isPopped || isScheduledToPop) {
        yield break;
      }

      if (PotentialMask != 0 && !Muffle) {

        

        bubbleColorMask = PotentialMask;

        if (!isRevealed) {
          RevealedThisTurn = true;
        }
        isRevealed = true;

      
        GameObject popEffect = PoolManager.GetInstance(m_shiftEffectPrefab);
        popEffect.transform.parent = this.gameObject.transform;
        popEffect.transform.localPosition = Vector3.zero;
        popEffect.transform.localScale = Vector3.one;
        popEffect.transform.localRotation = Quaternion.identity;

        if (m_revealSFX)
        {
            AudioManager.instance.PlaySoundEffect(m_revealSFX);
        }
        MivilinBoard mivilinBoard = board as MivilinBoard;
        if(mivilinBoard != null)
        mivilinBoard.specialBubbleActions.Remove(this);
      } else {
        // A muffled or colourless shift resets the bubble, so a later cascade can reveal it.
        Muffle = false;
        PotentialMask = BubbleColorMask.NoneMask;
        isRevealed = false;
        myDelay = -1f;
      }
      yield return null;
    }

    protected void OnAdjacentBubblePopped(IBubble bubble) {
      if (!isRevealed) {
        

        BaseBubble aBubble = bubble as BaseBubble;

        if (aBubble != null) {
          LannodexIceBubble si = bubble as LannodexIceBubble;
          if (si != null) {
            // A neighbouring ice bubble passes on the colour it is about to shift to.
            if (si.PotentialMask.IsSingleColor()) {
              Muffle = false;
              StartCoroutine(ChainMe(si.PotentialMask));
              
            }
          } else {
            if (aBubble.wasPoppedBy == PopCondition.ByColor) {
              if (aBubble.bubbleColorMask.IsSingleColor()) {
                StartCoroutine(ChainMe(aBubble.bubbleColorMask));
              } else if (aBubble is DoubleColorBubble) {
                var dBubble = aBubble as DoubleColorBubble;
                StartCoroutine(ChainMe(dBubble.lastThrownColor));
              } else {
                
                LogIt.Error(this,"Expected a single color but cBubble.bubbleColorMask is " + aBubble.bubbleColorMask);
              }

            }
          }
        }
      }

      

        // A popped rainbow neighbour pops this bubble after the shift delay, whether or not it is
        // revealed.
        if (bubble is RainbowBubble) {
        SchedulePop(m_shiftDelay,true);
      }
    }


    public void OnTurnStart()
    {
       RevealedThisTurn = false;
    }
  }
}
