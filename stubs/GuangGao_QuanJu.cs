// Stand-in for the global ad object (tag "QuanJu"): it shows no ad, it only says which one was asked for.
using UnityEngine;

public class GuangGao_QuanJu : MonoBehaviour
{
    public int GgType;

    public void FeiWu1()
    {
        Debug.Log("ad: FeiWu1");
    }

    public void FeiWu1OV()
    {
        Debug.Log("ad: FeiWu1OV");
    }
}
