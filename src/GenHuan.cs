/*
 * Sets the sibling Renderer's material to the skin at the index saved under "PiFu_int", index 0
 * when none is saved.
 */
using UnityEngine;

public class GenHuan : MonoBehaviour
{
    //Bus Skins
    public Material[] skins;

    public void ShuaXiang()
    {
        GetComponent<Renderer>().material = skins[PlayerPrefs.GetInt("PiFu_int", 0)];
    }
}
