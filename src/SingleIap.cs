using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Serializable pair of a store product ID and its product type.
/// </summary>
[System.Serializable]
public class SingleIap 
{
	public string productId;
	public ProductType productType;
}
