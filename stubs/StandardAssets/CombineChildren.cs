// Stand-in for the engine's standard-assets CombineChildren script.
using UnityEngine;

public class CombineChildren : MonoBehaviour {
}
