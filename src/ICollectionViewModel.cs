using System;

/// <summary>
/// What the collection view answers: a new background for a location, and fades to and from black;
/// each request carries the callback to call when done.
/// </summary>
public interface ICollectionViewModel
{
	event Action<string, Action> NewBackgroundAction;

	event Action<Action> FadeToBlackRequested;

	event Action<Action> FadeFromBlackRequested;
}
