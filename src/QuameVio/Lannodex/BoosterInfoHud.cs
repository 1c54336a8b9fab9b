/*
 * Shows one booster as an icon and a quantity label; UpdateData fills both from a BoosterTouple
 * and looks the sprite up in the assigned icon database.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class BoosterInfoHud : MonoBehaviour
	{
		[SerializeField]
	    private Image m_boosterImageIcon;
		[SerializeField]
		private Text m_boosterQty;				
		[SerializeField]
		private IconDatabase m_iconDatabase;

	    public void UpdateData(BoosterTouple boosterTouple)
	    {
			 m_boosterImageIcon.sprite = m_iconDatabase.GetIcon(boosterTouple);
	         m_boosterQty.text = "x " + boosterTouple.quantity;
	    }
	}
}
