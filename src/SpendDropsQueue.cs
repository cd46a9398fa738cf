/*
 * Queue entry marking that drops were spent, carrying no data.
 */
using UnityEngine;

public class SpendDropsQueue : BaseQueue {
    public SpendDropsQueue() {
    }
}
