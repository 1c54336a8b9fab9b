/*
 * Bubble that sits above the normal layer during a shot and takes on the colour of a bubble that
 * lands in its own cell. At turn start it moves itself to board layer 1 and disables its collider,
 * which leaves the default-layer cell free for a thrown bubble. OnBubbleLanded, also reached by a
 * touch before activation, records that bubble's colour in a static field and pops it, and
 * OnTurnEnd copies the recorded colour onto the duplicator. After all pops resolve it returns to
 * the default layer, and the layer setter keeps the board's cell entry in step with each move.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
  public class LannodexDuplicatorBubble : BaseBubble, IHandleTurnStart, IHandleBubbleLanded, IHandleTurnEnd, IHandleBubbleActionAfterPoppingAll, IHandleBubbleTouchBeforeActivation {

    [SerializeField]
    private GameObject m_artPrefab;

    private bool m_bubbleLandedInside = false;

    /// <summary>
    /// Static, so one recorded colour is shared by every duplicator instance, and any instance's
    /// OnSpawn clears it for all of them.
    /// </summary>
    private static BubbleColorMask? mirrorHitColor;

    public override BubbleColorMask bubbleColorMask {
      get {
        return base.bubbleColorMask;
      }
      set {
        base.bubbleColorMask = value;

        if (bubbleArt) {
          Animator animator = bubbleArt.GetComponent<Animator>();

          // Animator "Color" values are: all colours 7, red 1, green 2, blue 3, orange 4, purple 5
          // and yellow 6. Any other mask stays 0.
          int animatorState = 0;
          if (this.bubbleColorMask.IsEverything())
          {
            animatorState = 7;
          }
          else if (this.bubbleColorMask == BubbleColorMask.RedMask)
          {
            animatorState = 1;
          }
          else if (this.bubbleColorMask == BubbleColorMask.GreenMask)
          {
            animatorState = 2;
          }
          else if (this.bubbleColorMask == BubbleColorMask.BlueMask)
          {
            animatorState = 3;
          }
          else if (this.bubbleColorMask == BubbleColorMask.OrangeMask)
          {
            animatorState = 4;
          }
          else if (this.bubbleColorMask == BubbleColorMask.PurpleMask)
          {
            animatorState = 5;
          }
          else if (this.bubbleColorMask == BubbleColorMask.YellowMask)
          {
            animatorState = 6;
          }


          animator.SetInteger("Color", animatorState);
        }
      }
    }

    public override int layer {
        get {
          return base.layer;
        }

        protected set {
          int tLayer = base.layer;
          base.layer = value;

          // The board entry moves only when the layer really changed and the old cell still holds
          // this bubble. For example, going from 0 to 1 removes it at layer 0 and re-adds it at
          // layer 1.
          if (tLayer != base.layer && board != null) {
            if ((board.GetCell(col, row, tLayer) as LannodexDuplicatorBubble) == this) {
              board.RemoveCell(col, row, tLayer);
              board.SetCell(col, row, this, base.layer);
              gameObject.layer = 20;
            }
          }
        }
    }

    public override void Pop() {
      gameObject.layer = 8;
      base.Pop();
    }

    public override void Load(Dictionary<string, object> saveData)
    {
      base.Load(saveData);

      layer = Convert.ToInt32(saveData["layer"]);
    }

    public override Dictionary<string, object> GetSaveData()
    {
      Dictionary<string, object> cBubbleData = base.GetSaveData();
      // The saved layer is always 0, so Load puts the bubble back on layer 0.
      cBubbleData.Add("layer", 0);

      return cBubbleData;
    }

    public override void OnSpawn()
    {
      SetArt(m_artPrefab, artPlacement);
      m_bubbleLandedInside = false;
      mirrorHitColor =  null;
      base.OnSpawn();
    }

    public void OnBubbleLanded(IBubble bubble)
    {
      collider2d.enabled = true;

      if (bubble.Position == Position)
      {
        mirrorHitColor = bubble.bubbleColorMask;
        m_bubbleLandedInside = true;

        if (bubble is RainbowBubble) {
          bubble.Activate();
        }

        if (bubble is BaseSuperBubble)
        {
          Pop();
        }

        bubble.Pop();
      }
    }

    public void OnTurnStart()
    {
      gameObject.layer = 20;
      layer = 1;
      collider2d.enabled = false;
    }

    public virtual void OnTurnEnd()
    {
      if (isDropped || isScheduledToPop || isPopped || !isPoppable)
        return;

      if (m_bubbleLandedInside && mirrorHitColor != null && bubbleColorMask != mirrorHitColor.Value)
        bubbleColorMask = mirrorHitColor.Value;
      m_bubbleLandedInside = false;
    }

    public virtual void OnBubbleTouchBeforeActivation(IBubble bubble)
    {
      OnBubbleLanded(bubble);
    }

    public void OnBubbleActionAfterPoppingAll()
    {
      layer = (int)BubbleLayer.BUBBLE_LAYER_DEFAULT;
    }
  }
}
