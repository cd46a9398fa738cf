/*
 * A Mover that adds no behaviour of its own.
 */
using UnityEngine;
using DG.Tweening;

public class Pusher : Mover 
{
	
}
