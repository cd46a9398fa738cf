/*
 * Queue entry carrying an achievement's title and body text for display.
 */
using UnityEngine;

public class AchievementQueue : BaseQueue {
    public string title;
    public string body;

    public AchievementQueue(string _title, string _body) {
        title = _title;
        body = _body;
    }
}
