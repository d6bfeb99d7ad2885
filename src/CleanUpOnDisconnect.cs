using UnityEngine;

/// <summary>
/// Marks objects that GameNode destroys when a game ends or a peer leaves.
/// </summary>
public class CleanUpOnDisconnect : MonoBehaviour
{
}
