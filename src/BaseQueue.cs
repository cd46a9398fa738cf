/*
 * Common base type so different queued UI events can share one collection.
 */
using UnityEngine;

public class BaseQueue {
    public BaseQueue() {
    }
}
