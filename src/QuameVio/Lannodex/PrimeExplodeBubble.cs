/*
 * Mine bubble that flips between primed and unprimed at every turn end. When set off while primed,
 * it pops the topmost bubble in each valid cell that Position.GetInRange(2) returns. It is set off
 * when a bubble lands next to it, when it is touched before activation, or when it is popped. Pop
 * and Activate call each other, with isPopped and m_isActivated ending the loop, and m_isActivated
 * is cleared at turn start. Primed mines found in range are chained so they explode in turn. The
 * primed flag drives the art animator and is saved under the "primed" key.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
  public class PrimeExplodeBubble : BaseBubble, IHandleTurnEnd, IHandleBubbleLanded, IHandleTurnStart, IHandleBubbleTouchBeforeActivation
  {
    [SerializeField]
    private GameObject m_artPrefab;
    [SerializeField]
    protected GameObject m_explosionEffectPrefab;
    [SerializeField]
    private AudioClip m_explodeSfx;
    private bool m_isActivated;
    private bool m_primed;
    private HashSet<IBubble> m_toPop;
    private const string saveDataPrimedKey = "primed";

    private Animator m_artAnimator;

    /// <summary>
    /// Reports itself as not poppable, so another mine's PopTopBubble takes it only when it is
    /// primed.
    /// </summary>
    public override bool isPoppable
    {
      get { return false; }
    }

    public bool primed
    {
      get { return m_primed; }
      // UpdateAnimator uses m_artAnimator, which OnSpawn assigns, so the flag must not be set
      // before OnSpawn.
      set
      {
        m_primed = value;
        UpdateAnimator();
      }
    }

    public void OnBubbleLanded(IBubble bubble)
    {
      if (isPopped || isScheduledToPop || bubble == null)
      {
        return;
      }

      // A neighbouring landing pops both the landed bubble and this mine; a super bubble is
      // activated before it is popped.
      if (Position.IsNeighbor(bubble.Position))
      {
        if (bubble is BaseSuperBubble)
        {
          // activate directly in this case because otherwise we can't predict reasonably which bubble will get popped
          // first
          // because activation or popping might replace a different bubble
          bubble.Activate();
          bubble.Pop();
        }
        else
        {
          bubble.Pop();
        }

        Pop();
      }
    }

    public void OnBubbleTouchBeforeActivation(IBubble bubble)
    {
      Activate();
    }

    public override void Pop()
    {
      if (isPopped)
      {
        return;
      }

      base.Pop();
      Activate();
    }

    public override void Activate()
    {
      // Stops the Pop → Activate → Pop recursion after the first pass; OnTurnStart clears it.
      if (m_isActivated)
      {
        return;
      }

      m_isActivated = true;
      if (primed)
      {
        if (m_toPop == null)
        {
          m_toPop = new HashSet<IBubble>();
        }

        m_toPop.Clear();

        VectorHex[] neighborIndices = Position.GetInRange(2);

        for (int i = 0; i < neighborIndices.Length; i++)
        {
          if (board.IsValidGridPosition(neighborIndices[i]))
          {
            List<IBubble> bubbles = board.GetCells(neighborIndices[i]);
            if (bubbles == null || bubbles.Count <= 0)
            {
              continue;
            }

            // Picks the bubble with the highest layer value in the cell, for example one on layer
            // 1 over one on layer 0.
            IBubble topMost = bubbles[0];
            for (int j = 0; j < bubbles.Count; j++)
            {
              if (topMost.layer < bubbles[j].layer)
              {
                topMost = bubbles[j];
              }
            }
            PopTopBubble(topMost);
          }
        }

        foreach (IBubble bubble in m_toPop)
        {
          bool chain = IsChainable(bubble);
          // All targets are scheduled at delay 0, and only other mines are scheduled with chaining
          // on.
          bubble.SchedulePop(0f, chain);

          LogIt.Tom("Bubble type : " + bubble.GetType());
        }
      }

      Pop();

      base.Activate();
    }

    private bool IsChainable(IBubble bubble)
    {
      return bubble is PrimeExplodeBubble;
    }

    private void PopTopBubble(IBubble topBubble)
    {
      if (topBubble.isPopped ||m_toPop.Contains(topBubble))
      {
        return;
      }

      PrimeExplodeBubble otherPrimeExplodeBubble = topBubble as PrimeExplodeBubble;
      // A primed mine is taken even though it reports not poppable; unprimed mines are skipped and
      // logged.
      if (otherPrimeExplodeBubble != null && otherPrimeExplodeBubble.primed)
      {
        m_toPop.Add(topBubble);
      }
      else if (topBubble.isPoppable)
      {
        m_toPop.Add(topBubble);
      }
      else
      {
        LogIt.Tom("Top bubble type : " + topBubble.GetType());
      }
    }

    public override void OnSpawn()
    {
      SetArt(m_artPrefab, artPlacement);
      m_artAnimator = bubbleArt.GetComponent<Animator>();
      if (m_artAnimator == null)
      {
        Debug.LogError("PrimeExplodeBubble was expecting an animator on it's art!");
      }

      base.OnSpawn();
    }

    public void OnTurnStart()
    {
      UpdateAnimator();
      // Cleared here so the mine can be set off again in the new turn.
      m_isActivated = false;
    }

    private void UpdateAnimator()
    {
      m_artAnimator.SetBool(saveDataPrimedKey, primed);
    }

    protected override IEnumerator PopAnimationSequence()
    {
      if (!primed)
      {
        // Play special sounds only for dropped bubbles
        if (isDropped && popSfx != null)
        {
          AudioManager.instance.PlaySoundEffect(popSfx);
        }
        yield return StartCoroutine(base.PopAnimationSequence());
      }
      else
      {
        if (m_explodeSfx != null)
        {
          AudioManager.instance.PlaySoundEffect(m_explodeSfx);
        }

        // Play particle effect
        GameObject popEffect = PoolManager.GetInstance(m_explosionEffectPrefab);
        popEffect.transform.parent = this.gameObject.transform;
        popEffect.transform.localPosition = Vector3.zero;
        popEffect.transform.localScale = Vector3.one;
        popEffect.transform.localRotation = Quaternion.identity;

        // For a mine that is on the grid and not dropped, the effect is moved under the board's
        // bubble container instead of staying on this bubble.
        if (row != -1 &&
          col != -1 && !isDropped)
        {
          popEffect.transform.parent = board.bubbleContainer;
        }

        ParticleSystem particleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
        particleSystem.Play(true);

        // Hide this bubble
        this.collider2d.enabled = false;
        bubbleArt.SetActive(false);

        // wait for particle effect to finish before destroying this bubble
        while (particleSystem.isPlaying)
        {
          yield return null;
        }

        // return the particle effect to the pool manager
        PoolManager.PoolObject(popEffect);
      }
    }

    public void OnTurnEnd()
    {
      // Alternates every turn: a mine placed primed is unprimed after one turn end and primed
      // again after the next.
      primed = !primed;
    }

    public override void Load(Dictionary<string, object> saveData)
    {
      base.Load(saveData);

      object primedValue = null;
      // Save data without the key leaves primed at its current value.
      if (saveData.TryGetValue(saveDataPrimedKey, out primedValue))
      {
        primed = (bool)primedValue;
      }
    }

    public override Dictionary<string, object> GetSaveData()
    {
      Dictionary<string, object> cBubbleData = base.GetSaveData();
      cBubbleData[saveDataPrimedKey] = primed;

      return cBubbleData;
    }

    protected override IEnumerator DropSequenceRoutine()
    {
      yield return base.DropSequenceRoutine();
    }
  }
}
