/*
 * Queue entry pairing a tutorial tag with the list of animation entries to play.
 */
using UnityEngine;
using System.Collections.Generic;

public class LazloQueue : BaseQueue {
    public string tutorialTag;
    public List<AnimationQueue> queue;

    public LazloQueue(string _tutorialTag, List<AnimationQueue> _queue) {
        tutorialTag = _tutorialTag;
        queue = _queue;
    }
}
