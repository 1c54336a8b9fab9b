/*
 * Shows a direction arrow only when the active scene is named m_editorScene. ThreeWayBlastBubble
 * turns this arrow to show its rotation direction.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class ThreeWayBlastEditorScript : MonoBehaviour {

    [SerializeField]
    private GameObject m_arrow = null;

    [SerializeField]
    private string m_editorScene = "LannodexLevelEditor";

	// Use this for initialization
	void Start ()
    {
        // Checked once at Start.
        if (SceneManager.GetActiveScene().name == m_editorScene)
        {
            m_arrow.SetActive(true);    
        }
        else
        {
            m_arrow.SetActive(false);
        }		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    // Rotation left
    public void RotateArrowLeft()
    {
        Quaternion rotation = m_arrow.transform.localRotation;
        rotation.z = 180f;
        m_arrow.transform.localRotation = rotation;
        return;
    }

    // Back to original rotation
    public void RotateArrowRight()
    {
        // Identity restores the arrow's prefab orientation, which ThreeWayBlastBubble uses for a
        // positive rotation direction.
        m_arrow.transform.localRotation = Quaternion.identity;
    }
}
