using UnityEngine;

//The camera that shows the cars in the car selection menu
public class CameraCarSelection : MonoBehaviour
{
}
