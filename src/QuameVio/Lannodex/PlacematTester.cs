/*
 * Hands the serialized model to the presenter on Start, and SendModelToPresenter is public so the
 * same assignment can be repeated later.
 */
namespace QuameVio.Lannodex 
{
	using UnityEngine;
		
	public class PlacematTester : MonoBehaviour 
	{
        [SerializeField]
        private PlacematPresenter m_presenter;
        [SerializeField]
        private PlacematModel m_model;

		public PlacematTester ()
		{
		}

        private void Start()
        {
            SendModelToPresenter();
        }

        public void SendModelToPresenter()
        {
            m_presenter.Model = m_model;
        }
	}
}
