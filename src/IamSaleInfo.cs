using System;

/// <summary>The in-app sale on offer: its id, the message trigger, the product, how often it can be bought and until when.</summary>
[Serializable]
public class IamSaleInfo
{
	public string saleId;
	public string triggerName;
	public string saleSku;
	public int maxPurchases;
	public DateTimeOffset endDate;
}
