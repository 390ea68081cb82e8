using UnityEngine;

public class AutofixLayout : MonoBehaviour
{
    public void RefreshUI()
    {
    }
}
