using UnityEngine;

public class CommandTemplate : MonoBehaviour
{
}
