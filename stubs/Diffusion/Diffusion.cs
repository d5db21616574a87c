// Stands in for the Diffusion share component: the game only holds a reference to it.
using UnityEngine;

public class Diffusion : MonoBehaviour
{
}
