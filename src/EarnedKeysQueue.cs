/*
 * Queue entry recording how many keys were just earned.
 */
using UnityEngine;

public class EarnedKeysQueue : BaseQueue {
    public int reward;

    public EarnedKeysQueue(int _reward) {
        reward = _reward;
    }
}
