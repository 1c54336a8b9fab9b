/*
 * Minimal IPlacematRepositionable: a click only logs the frame number, and the interface's
 * transform is served by the component's own Transform through an explicit implementation.
 */
using QuameVio.Popups;
using UnityEngine.EventSystems;
using UnityEngine;
namespace QuameVio.Lannodex
{
    public class BasePlacematRepositionable: MonoBehaviour, IPlacematRepositionable, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            LogIt.Log(Time.frameCount + " BasePlacematRepositionable.OnPointerClick" );
        }

        Transform IPlacematRepositionable.transform
        {
            get { return transform; }
        }
    }
}
