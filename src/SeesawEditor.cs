/*
 * Setup marks a seesaw by its link number. A two-digit link sets local y to 0.01, and any nonzero
 * link shows only the child named Icon plus the link's first digit, so link 23 shows Icon2.
 */
using UnityEngine;

public class SeesawEditor : MonoBehaviour {

   

    public void Setup(int _seesawLink = 0)
    {
        if(_seesawLink.ToString().Length == 2)
        {
            CuriousUtilities.SetLocalPosY(transform, 0.01f);
        }
        if (_seesawLink != 0)
        {


            foreach (Transform child in transform)
            {
                if (child.name == "Icon" + _seesawLink.ToString()[0])
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
        }


    }
}
