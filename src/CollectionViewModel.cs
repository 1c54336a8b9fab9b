/*
 * Turns the view's callback-based events into coroutines that a caller can yield on. Each routine
 * raises its event with a callback that sets a local flag, then yields once per frame until that
 * flag is set. The routine therefore finishes only after a subscribed handler invokes the
 * callback.
 */
using System.Collections;
using System;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using QuameVio.Events;
using QuameVio.Windowing;
using QuameVio.Cameras;

public class CollectionViewModel : MonoViewModel, ICollectionViewModel
{ 
    public event Action<string, Action> NewBackgroundAction;
    public event Action<Action> FadeToBlackRequested;
    public event Action<Action> FadeFromBlackRequested;

    public IEnumerator ChangeBackgroundRoutine(string newBackgroundId)
    {
        bool complete = false;
        // The closure captures the flag, so a handler running on another coroutine can end the
        // loop below. If the callback fires during Dispatch itself, the loop never yields.
        Action completeCallback = delegate { complete = true; };
        NewBackgroundAction.Dispatch(newBackgroundId, completeCallback);

        while (!complete)
        {
            yield return null;
        }
    }

    public IEnumerator FadeToBlackRoutine()
    {
        bool complete = false;
        Action completeCallback = delegate { complete = true; };
        FadeToBlackRequested.Dispatch(completeCallback);

        while (!complete)
        {
            yield return null;
        }
    }

    public IEnumerator FadeFromBlackRoutine()
    {
        bool complete = false;
        Action completeCallback = delegate { complete = true; };
        FadeFromBlackRequested.Dispatch(completeCallback);

        while (!complete)
        {
            yield return null;
        }
    }
}
