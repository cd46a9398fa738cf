/*
 * Queue entry for mission progress: the mission id and type, progress before and after, and the
 * amount required.
 */
using UnityEngine;

public class MissionQueue : BaseQueue {
    public int missionid;
    public string type;
    public int previous;
    public int current;
    public int required;
    public MissionQueue(int _missionid, string _type, int _previous, int _current, int _required) {
        missionid = _missionid;
        type = _type;
        previous = _previous;
        current = _current;
        required = _required;
    }
}
