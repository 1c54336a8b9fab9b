/*
 * Turns the callback-based SavePlayer call into a Unity yield instruction: the save starts in the
 * constructor, and a coroutine that yields this object waits until the callback arrives, then
 * reads isSuccessful.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

public class SavePlayerYieldable : CustomYieldInstruction
{
    public bool isDone { get; private set; }
    public bool isSuccessful { get; private set; } 

    public override bool keepWaiting
    {
        get { return !isDone; }
    }

    public SavePlayerYieldable(LannodexDynamoDB lannodexDynamoDB, QuameVio.Lannodex.LannodexPlayerData playerData)
    {
        lannodexDynamoDB.SavePlayer(HandleResult, playerData);
    }

    private void HandleResult(bool isSuccessful)
    {
        this.isSuccessful = isSuccessful;
        isDone = true;
    }
}
