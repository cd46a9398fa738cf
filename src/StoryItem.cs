/*
 * Component that only holds a StoryData reference on its game object.
 */
using UnityEngine;

public class StoryItem : MonoBehaviour {
	public StoryData data;
}
