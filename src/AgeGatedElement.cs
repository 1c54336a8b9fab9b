using UnityEngine;

public class AgeGatedElement : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // Checked every frame, so the element hides as soon as the age is set, and stays inactive
        // because Update stops running once it is.
        if (CoppaCompliance.ageSet == true && CoppaCompliance.underThirteen == true)
        {
            gameObject.SetActive(false);
        }
    }
}
