/*
 * Confirm-cancel popup used for exiting, with no behaviour of its own.
 */
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class ExitPopup : ConfirmCancelPopup
    {

    }
}
