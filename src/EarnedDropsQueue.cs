/*
 * Queue entry for earned drops, keeping the level and XP from before the reward.
 */
using UnityEngine;

public class EarnedDropsQueue : BaseQueue {
    public int reward;
    public int oldLevel;
    public int oldXP;

    public EarnedDropsQueue(int _reward, int _oldLevel, int _oldXP) {
        reward = _reward;
        oldLevel = _oldLevel;
        oldXP = _oldXP;
    }
}
