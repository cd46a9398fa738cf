/*
 * Queue entry holding the arguments of one pointing-arm animation, passed unchanged to
 * LazloController.PlayHandAnimation.
 */
using UnityEngine;

public class HandAnimationQueue : AnimationQueue {
	public string voName;
	public Transform target;
	public Vector3 offset;
	public Vector3 movement;
	public float moveTime;
	public float moveDelay;
	public float angle;
	public bool rightSide;
	public bool is3D;
	/// <summary>
	/// The arm enters along a line tilted by angle degrees, from the right unless rightSide is
	/// false, then moves by movement after moveDelay seconds; it leaves only when the voice line
	/// voName finishes.
	/// </summary>
	public HandAnimationQueue(string _voName,Transform _target,Vector3 _offset,Vector3 _movement,float _moveTime,float _moveDelay,float _angle = 0f,bool _rightSide = true,bool _is3D = false) {
		voName = _voName;
		target = _target;
		offset = _offset;
		movement = _movement;
		moveTime = _moveTime;
		moveDelay = _moveDelay;
		angle = _angle;
		rightSide = _rightSide;
		is3D = _is3D;
	}
	// Points at a 3D object with no offset or movement, the other values at their defaults.
	public HandAnimationQueue(string _voName,Transform _target) : this(_voName,_target,Vector3.zero,Vector3.zero,0f,0f,0f,true,true) {
	}
}
