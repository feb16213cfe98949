/*
 * Turns on split-screen divider lines for the number of human players: none for one, vertical for
 * two, and both lines for three or more, plus the blind for exactly three.
 */
using UnityEngine;

public class SplitScreenLines : MonoBehaviour
{
    public GameObject Horizontal;

    public GameObject Vertical;

    public GameObject ThreePlayerBlind;

    private void Start()
    {
        int humanCount = BaseRace.HumanCount;

        Horizontal.SetActive(humanCount > 2);
        Vertical.SetActive(humanCount > 1);
        ThreePlayerBlind.SetActive(humanCount == 3);

        gameObject.SetActive(humanCount > 1);
    }
}
