/*
 * Holds the arguments of a pending shop-dialog request: tab, editor manager, delay and scroll. By
 * default it uses the BlopButton tab with nothing else set.
 */
using UnityEngine;

public struct QueuedShopCall {
    public string tab;
    public GenerateEditor editorManager;
    public float delay;
    public float scroll;

    public QueuedShopCall(string _tab = "BlopButton", GenerateEditor _editorManager = null, float _delay = 0f, float _scroll = 0f) {
        tab = _tab;
        editorManager = _editorManager;
        delay = _delay;
        scroll = _scroll;
    }
}
