/*
 * Queue entry marking that keys were spent, carrying no data.
 */
using UnityEngine;

public class SpendKeysQueue : BaseQueue {
    public SpendKeysQueue() {
    }
}
