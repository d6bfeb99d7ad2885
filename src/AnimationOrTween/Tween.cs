using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// When a Tween finishes playing in the forward or reverse direction, it can perform an action.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Sign matches Direction, so Forward (1) and Reverse (-1) compare directly.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// Which direction the tween will play in.
	/// </summary>

	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
