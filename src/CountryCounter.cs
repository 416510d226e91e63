/*
 * Holds a counter object, its text and a count starting at zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountryCounter : MonoBehaviour {

    public GameObject counterGO;
    public Text countText;

    private int counterCount = 0;

}
