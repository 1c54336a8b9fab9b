/*
 * Glass bubble that, when activated, pops itself together with every glass bubble linked to it
 * through adjacent default-layer cells. Activate runs a breadth-first search from this bubble,
 * then schedules each found bubble to pop after a delay that grows with its step distance, so the
 * pops ripple outward. After that it calls the base activation. A touch by any non-null bubble
 * before activation takes the same path.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using QuameVio.BubbleShooter;
using UnityEngine.Serialization;

namespace QuameVio.Lannodex
{
  public class LannodexGlassBubble : BaseBubble, IHandleBubbleTouchBeforeActivation
  {
    [SerializeField]
    private GameObject m_artPrefab;

    private VectorHex[] m_immediateNeighbors;

    public override void OnSpawn()
    {
      SetArt(m_artPrefab, artPlacement);
      base.OnSpawn();
      // The neighbour buffer is allocated once, on first spawn, and kept across later spawns.
      if (m_immediateNeighbors == null)
      {
        m_immediateNeighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];

        for (int i = 0; i < m_immediateNeighbors.Length; i++)
        {
          m_immediateNeighbors[i] = new VectorHex();
        }
      }
    }

    public override void Activate()
    {
      List<BubbleDistance> connectedGlassBubbles = GetConnectedGlassBubble(this);
      // The search includes the start bubble at distance 0 whenever it is poppable, so this check
      // fails only for an unpoppable bubble.
      if (connectedGlassBubbles.Count >= 1)
      {
        m_wasPoppedBy = PopCondition.ByColor;

        float cEffectBaseDelay = 0f;
        float cEffectStageDelay = 0.1f;

        foreach (BubbleDistance bubble in connectedGlassBubbles)
        {
          bubble.bubble.wasPoppedBy = PopCondition.ByColor;
          // Each step adds 0.1 s of delay, so a glass bubble two steps away in the chain pops at
          // 0.2 s.
          bubble.bubble.SchedulePop(cEffectBaseDelay + cEffectStageDelay * bubble.distance, false);
        }
      }

      base.Activate();
    }

    virtual protected List<BubbleDistance> GetConnectedGlassBubble(IBubble firstBubble)
    {
      List<BubbleDistance> cBubblesAffected = new List<BubbleDistance>();

      HashSet<IBubble> cBubblesExamined = new HashSet<IBubble>();

      List<BubbleDistance> cBubblesDistanceToCheck = new List<BubbleDistance>();
      // Mirrors the queue entry for entry, so RemoveAt(0) on both lists keeps them aligned and
      // lets the loop skip bubbles already waiting in the queue.
      List<IBubble> cBubblesInBothLists = new List<IBubble>();

      if (!firstBubble.isPoppable)
      {
        return cBubblesAffected;
      }

      // A simple breadth first search to find the bubbles affected.
      cBubblesDistanceToCheck.Add(new BubbleDistance(firstBubble, 0));
      cBubblesInBothLists.Add(firstBubble);

      VectorHex[] cNeighborIndices = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];

      while (cBubblesDistanceToCheck.Count > 0)
      {
        BubbleDistance bubbleDistance = cBubblesDistanceToCheck[0];


        cBubblesAffected.Add(bubbleDistance);
        cBubblesExamined.Add(bubbleDistance.bubble);

        cBubblesDistanceToCheck.RemoveAt(0);
        cBubblesInBothLists.RemoveAt(0);

        // Collect the cells around the bubble.
        bubbleDistance.bubble.Position.GetNeighborsNonAlloc(cNeighborIndices);

        foreach(VectorHex cellIndex in cNeighborIndices)
        {
          if (!board.IsValidGridPosition(cellIndex))
            continue;
                        
          IBubble otherBubble = board.GetCell(cellIndex.col, cellIndex.row, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);

          if(otherBubble == null)
            continue;

          if (!otherBubble.isPoppable)
            continue;

          if (cBubblesExamined.Contains(otherBubble) || cBubblesInBothLists.Contains(otherBubble))
            continue;
          
          // Bubbles already scheduled by another effect are left out, so they are not scheduled a
          // second time.
          if(otherBubble.isScheduledToPop)
            continue;

          // Only glass bubbles continue the chain.
          if(!(otherBubble is LannodexGlassBubble)){
              continue;
          }


          cBubblesDistanceToCheck.Add(new BubbleDistance(otherBubble, bubbleDistance.distance + 1));
      
          cBubblesInBothLists.Add(otherBubble);
        }
      }

      return cBubblesAffected;
    }

    public void OnBubbleTouchBeforeActivation(IBubble bubble)
    {
      if (bubble != null)
      {
        Activate();
      }
    }
  }
}
