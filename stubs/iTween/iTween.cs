// Stand-in for iTween (an outside tweening library): the tween is a component on its target, moved by the player loop.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum LoopType { none, loop, pingPong }

    public enum EaseType { linear }

    Vector3 m_amount;
    Space m_space;
    float m_time = 1f, m_elapsed;
    LoopType m_loopType;
    Vector3 m_start;
    int m_direction = 1;

    /// <summary>Moves the target by "amount" over "time" seconds, in the "space" given, and loops as "loopType" says.</summary>
    public static void MoveBy(GameObject target, Hashtable args)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.m_amount = (Vector3)args["amount"];
        tween.m_space = args.ContainsKey("space") ? (Space)args["space"] : Space.Self;
        if (args.ContainsKey("time")) tween.m_time = (float)args["time"];
        if (args.ContainsKey("loopType")) tween.m_loopType = (LoopType)args["loopType"];
        tween.m_start = tween.m_space == Space.World ? target.transform.position : target.transform.localPosition;
    }

    void Update()
    {
        m_elapsed += Time.deltaTime;
        while (m_elapsed >= m_time && m_loopType != LoopType.none)
        {
            m_elapsed -= m_time;
            if (m_loopType == LoopType.pingPong) m_direction = -m_direction;
        }
        float t = Mathf.Clamp01(m_elapsed / m_time);
        float along = m_direction > 0 ? t : 1f - t;
        Vector3 p = m_start + m_amount * along;
        if (m_space == Space.World) transform.position = p;
        else transform.localPosition = p;
        if (m_loopType == LoopType.none && m_elapsed >= m_time) Destroy(this);
    }
}
