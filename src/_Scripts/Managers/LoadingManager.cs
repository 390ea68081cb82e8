using UnityEngine;

public class LoadingManager : MonoBehaviour
{
}
