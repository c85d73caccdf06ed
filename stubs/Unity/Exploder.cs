// Stand-in for the Exploder effect on the Cube, which in the Unity scene breaks its mesh apart: it only reports the explosion.
using UnityEngine;

public class Exploder : MonoBehaviour
{
    public void Explode() => print(gameObject.name + " explodes");
}
