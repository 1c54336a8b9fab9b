/*
 * Starts a cloud-save load as soon as it is built. A coroutine waits until the callback sets
 * isDone, and the result properties are read after that.
 */
using QuameVio.Lannodex;
using UnityEngine;

/// <summary>Waits for a player record to load from the cloud save.</summary>
public class LoadPlayerYieldable : CustomYieldInstruction
{
	public bool isDone { get; private set; }
	public bool isSuccessful { get; private set; }
	public bool notFound { get; private set; }
	public LannodexPlayerData playerData { get; private set; }

	public override bool keepWaiting
	{
		get { return !isDone; }
	}

	public LoadPlayerYieldable(LannodexDynamoDB lannodexDynamoDB, string id, bool isFacebookId)
	{
		lannodexDynamoDB.LoadPlayerById(HandleResult, id);
	}

	private void HandleResult(bool isSuccessful, bool notFound, bool isCorrupted, LannodexPlayerData playerData)
	{
		// The loader reports a checksum mismatch as success with isCorrupted set. Folding it in
		// here makes a corrupted record read as a failed load with no data.
		this.isSuccessful = isSuccessful && !isCorrupted;
		this.notFound = notFound;
		this.playerData = playerData;
		isDone = true;
	}
}
