// Stand-in for the template project's SimpleCameraController (a free-fly editor camera); the game
// only keeps a reference to it, so it does nothing here.
using UnityEngine;

public class SimpleCameraController : MonoBehaviour
{
}
